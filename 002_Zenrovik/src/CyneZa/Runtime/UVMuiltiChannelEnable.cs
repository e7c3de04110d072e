/*
 * Undoable command that switches one UV channel of the edited mesh's loop pool on or off. It saves
 * that channel's previous state in BackupData and writes it back on undo.
 */
using Zenrovik.UModeler;
using Zenrovik.UModeler.Models;

namespace Zenrovik.CyneZa.Runtime
{
    public class UVMuiltiChannelEnable : UVEditorCommand
    {
        public int UVChannel { get; set; }
        public bool ChannelEnable { get; set; }
        public bool BackupChannelEnable { get; set; }        

        public UVMuiltiChannelEnable(CyneZaEditableMesh modelerMesh, int uvChannel, bool channelEnable)
        {
            ModelerMesh = modelerMesh;
            UVChannel = uvChannel;
            ChannelEnable = channelEnable;
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            GetEdMesh().LoopPool.SetMultiUVEnable(UVChannel, ChannelEnable);
        }

        public override void BackupData()
        {
            base.BackupData();

            // This is the only place BackupChannelEnable is set from the mesh, and OnUndo writes
            // back whatever value it holds.
            BackupChannelEnable = GetEdMesh().LoopPool.GetMultiUVEnabled(UVChannel);
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            GetEdMesh().LoopPool.SetMultiUVEnable(UVChannel, BackupChannelEnable);
        }
    }
}

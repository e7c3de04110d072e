/*
 * Undoable command that sets a hotspot's default magnification and re-lays out the hotspot.
 * BackupData records the current value before execution; undo puts it back and lays out again.
 */
using UnityEngine;


namespace Zenrovik.CyneZa.Runtime
{
    /// <summary>
    /// Hotspot 디폴트 확대율설정 Command
    /// </summary>
    public class HotspotDefaultMagnificationCommand : HotspotCommand
    {
        [SerializeField]
        public float NewMagnification;
        
        [SerializeField] 
        private float OldMagnification;

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            UpdateMagnification(NewMagnification);
        }
        
        /// <summary>
        /// 외부에서 확대율 변경
        /// </summary>
        /// <param name="newMagnification"></param>
        public void UpdateMagnification(float newMagnification)
        {
            // Stores the value first so a later redo applies the latest magnification set from
            // outside, then applies it and re-lays out.
            NewMagnification = newMagnification;
            Hotspot.DefaultMagnification = NewMagnification;
            Hotspot.UpdateHotspotLayout();
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            base.OnUndo(commandContext); 

            Hotspot.DefaultMagnification = OldMagnification;
            Hotspot.UpdateHotspotLayout();
        }

        public override void BackupData()
        {
            base.BackupData(); 

            OldMagnification = Hotspot.DefaultMagnification; 
        }
         
    }
}

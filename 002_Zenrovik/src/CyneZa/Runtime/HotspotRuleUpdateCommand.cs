/*
 * Applies the stored HotspotRule to the currently selected hotspot layout and then runs the base
 * execute step, calling SetDirty only when the context reports a redo; BackupData adds a backup of
 * that selected layout after the base backup.
 */
namespace Zenrovik.CyneZa.Runtime
{
    using UnityEngine;

    public class HotspotRuleUpdateCommand : HotspotCommand
    {
        [SerializeField]
        public HotspotRule UpdateRule;
        
        protected override void OnExecute(UMXCommandContext commandContext)
        {
            Hotspot.GetSelectedHotspotLayout().SetRule(UpdateRule);
            base.OnExecute(commandContext);
            if (commandContext.IsRedoing)
            {
                SetDirty();
            }
        }

        public override void BackupData()
        {
            base.BackupData();
            BackupHotspot(Hotspot.SelectedHotspotLayout);
        }
    }
}

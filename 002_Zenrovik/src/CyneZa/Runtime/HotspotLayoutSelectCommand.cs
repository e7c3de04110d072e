/*
 * Undoable command that switches the selected hotspot layout index. BackupData records the current
 * index, execute applies NewSelectedHotspotIndexing, and undo restores the recorded one.
 */
namespace Zenrovik.CyneZa.Runtime
{
  using UnityEngine;

  public class HotspotLayoutSelectCommand : HotspotCommand
  {
    [SerializeField] public int NewSelectedHotspotIndexing;
    [SerializeField] private int OldSelectedHotspotIndexing;

    protected override void OnExecute(UMXCommandContext commandContext)
    {
      Hotspot.SetSelectedHotspotLayout(this.NewSelectedHotspotIndexing);
    }

    protected override void OnUndo(UMXCommandContext commandContext)
    {
      base.OnUndo(commandContext);
      Hotspot.SetSelectedHotspotLayout(this.OldSelectedHotspotIndexing);
    }

    public override void BackupData()
    {
      base.BackupData();
      // The restored index is right only if this runs before OnExecute changes the selection.
      this.OldSelectedHotspotIndexing = Hotspot.SelectedHotspotLayout;
    }
  }
}

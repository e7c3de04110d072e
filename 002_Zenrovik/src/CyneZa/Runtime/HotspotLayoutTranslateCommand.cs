/*
 * Undoable command that records which hotspot layout was selected, along with a copy of its data,
 * so that redo can reapply that layout and undo can restore the selection. BackupData captures the
 * index and the clone only once. The first execution refreshes the stored copy from the live
 * layout. A redo writes the stored copy back and marks the command dirty.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
	public class HotspotLayoutTranslateCommand : HotspotCommand
	{
		public int SelectedHotspotIndexing { get { return selectedHotspotIndexing; } }

		[SerializeField]
		private int selectedHotspotIndexing;

		[SerializeField]
		private HotspotLayout translateHotspotLayout;

		protected override void OnExecute(UMXCommandContext commandContext)
		{
			if (commandContext.IsRedoing)
			{
				if (Hotspot != null)
				{
					Hotspot.SetHotspotData(translateHotspotLayout);
					Hotspot.SetSelectedHotspotLayout(selectedHotspotIndexing);
					SetDirty();
				}
			}
			else
			{
				UpdateHotspotData();
			}
		}

		protected override void OnUndo(UMXCommandContext commandContext)
		{
			base.OnUndo(commandContext);
			Hotspot.SetSelectedHotspotLayout(SelectedHotspotIndexing);
		}

		public void UpdateHotspotData()
		{
			translateHotspotLayout.Copy(Hotspot.FindHotspotByIndex(selectedHotspotIndexing));
			Hotspot.UpdateHotspotLayout();
		}

		public HotspotLayout GetModifyHotspotLayout()
		{
			return Hotspot.FindHotspotByIndex(selectedHotspotIndexing);
		}


		public override void BackupData()
		{
			base.BackupData();
			// A non-null layout means a backup already ran, so later calls keep the first
			// snapshot.
			if (translateHotspotLayout == null)
			{
				BackupHotspot(Hotspot.SelectedHotspotLayout);
				selectedHotspotIndexing = Hotspot.SelectedHotspotLayout;
				translateHotspotLayout = Hotspot.FindHotspotByIndex(selectedHotspotIndexing).Clone();
			}
		}
	}
}

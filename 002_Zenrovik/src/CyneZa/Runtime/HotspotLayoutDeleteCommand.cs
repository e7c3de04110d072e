/*
 * Deletes the selected hotspot layout. BackupData saves the selected index and backs up that
 * hotspot, OnExecute removes the entry at that index and clears the selection to -1, and OnUndo
 * only restores the selection.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
	public class HotspotLayoutDeleteCommand : HotspotCommand
	{

		[SerializeField]
		private int SelectedHotspotIndexing;

		protected override void OnExecute(UMXCommandContext commandContext)
		{
			Hotspot.RemoveHotspotData(SelectedHotspotIndexing);
			Hotspot.SetSelectedHotspotLayout(-1);

		}

		protected override void OnUndo(UMXCommandContext commandContext)
		{
			Hotspot.SetSelectedHotspotLayout(SelectedHotspotIndexing);

		}

		public override void BackupData()
		{
			base.BackupData();

			BackupHotspot(Hotspot.SelectedHotspotLayout);

			SelectedHotspotIndexing = Hotspot.SelectedHotspotLayout;
		}

	}
}

/*
 * Base for undoable hotspot edits. Before execution it calls BackupData, which is an empty hook
 * for subclasses, and BackupHotspot is the protected helper that clones a layout by index into the
 * backup list. After undo, OnPostUndo writes those clones back and refreshes the hotspot layout.
 * OnExecute and OnUndo do nothing at this level.
 */
using System.Collections.Generic;
using Zenrovik.UModeler.Models;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public abstract class HotspotCommand : UMXCommand
    {
        #region Variables

        [SerializeField]
        private List<HotspotLayout> hotspotBackupData = new List<HotspotLayout>();

        [SerializeField]
        private CyneZaHotspot hotspot;

        [ValidationNotNull]
        public CyneZaHotspot Hotspot
        {
            // Falls back to the active hotspot when none is set and stores it, so later calls keep
            // using that hotspot even if the active one changes.
            get => hotspot != null ? hotspot : hotspot = CyneZaEditableMeshEvents.ActiveHotspot;
            set => hotspot = value;
        }

        #endregion

        #region Properties

        public virtual UMXCommandModificationType ModificationType => UMXCommandModificationType.Hotspot;

        public virtual EdBuildHint BuildHint => EdBuildHint.None;

        #endregion


        #region Execution

        protected override void OnPreExecute()
        {
            BackupData();
            base.OnPreExecute();
        }

        protected void BackupHotspot(int hotspotIndex)
        {
            // Only the first backup for each layout index is kept, so repeated calls keep the
            // state from before the earliest change.
            if (Hotspot != null && hotspotBackupData.Find(a => a.LayoutIndex == hotspotIndex) == null)
            {
                var layout = Hotspot.FindHotspotByIndex(hotspotIndex);
                if (layout != null)
                    hotspotBackupData.Add(layout.Clone());
            }
        }

        public virtual void BackupData()
        {
        }

        /// <summary>
        /// Writes every saved clone back; with no hotspot, nothing is restored or refreshed.
        /// </summary>
        public virtual void RestoreData()
        {
            if (Hotspot != null)
            {
                foreach (var data in hotspotBackupData)
                    Hotspot.SetHotspotData(data);
                SetDirty();
            }
        }

        protected void SetDirty()
        {
            if (Hotspot != null)
                Hotspot.UpdateHotspotLayout();
        }

        #endregion

        internal override void OnPostUndo()
        {
            base.OnPostUndo();
            RestoreData();
            SetDirty();
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
        }
    }
}

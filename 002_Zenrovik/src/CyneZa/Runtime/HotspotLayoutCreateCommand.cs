/*
 * Command that adds a rectangular hotspot layout spanning Pos0 and Pos1. The first execution takes
 * the next index from Hotspot.HotspotIndexing, advances that counter and selects the new layout. A
 * redo reuses the stored layout so its index stays the same, and undo removes it from Hotspot.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    /// <summary>
    /// 핫스팟 레이아웃 생성 커맨드
    /// </summary>
    public class HotspotLayoutCreateCommand : HotspotCommand
    {
        [SerializeField]
        private HotspotLayout hotspotLayoutData;
        [field: SerializeField]
        public Vector2 Pos0 { get; internal set; }
        [field: SerializeField]
        public Vector2 Pos1 { get; internal set; }

        public int NewHostpotLayoutIndex
        {
            get
            {
                // -1 until the command has executed once.
                if (hotspotLayoutData == null)
                    return -1;
                return hotspotLayoutData.LayoutIndex;
            }
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            if (!commandContext.IsRedoing || hotspotLayoutData == null)
            {
                hotspotLayoutData = new HotspotLayout();

                hotspotLayoutData.LayoutIndex = Hotspot.HotspotIndexing;
                hotspotLayoutData.LayoutName = "";
                Hotspot.HotspotIndexing++;

                hotspotLayoutData.SetRectangle(Pos0, Pos1);
                // Selection must follow the index assignment above, because this getter reads
                // LayoutIndex.
                Hotspot.SetSelectedHotspotLayout(NewHostpotLayoutIndex);
            }
            Hotspot.SetHotspotData(hotspotLayoutData);
            if (commandContext.IsRedoing)
                SetDirty();
            base.OnExecute(commandContext);
        }

        /// <summary>
        /// Needs a prior execution, since hotspotLayoutData is null until OnExecute has run.
        /// </summary>
        public void UpdatePos()
        {
            hotspotLayoutData.SetRectangle(Pos0, Pos1);
            Hotspot.SetHotspotData(hotspotLayoutData);
            SetDirty();
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            base.OnUndo(commandContext);
            if (hotspotLayoutData != null)
            {
                Hotspot.RemoveHotspotData(hotspotLayoutData);
            }
        }
    }
}

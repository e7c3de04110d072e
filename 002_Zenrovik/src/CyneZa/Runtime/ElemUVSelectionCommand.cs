/*
 * An undoable command that sets the UV selection of an editable mesh. It combines stored UV IDs
 * and loop IDs with the current selection according to a select mode. The constructor records the
 * selection's current UV channel. If faces are given, it replaces the loop list with the loops of
 * those faces that are unwrapped on that channel. Execute saves the original element IDs before
 * selecting, so Undo can restore them through RevertSelection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class ElemUVSelectionCommand : ElemSelectionCommandCommon
    {
        /********************
         * Data
         ********************/
        #region data

        [field: SerializeField]
        public SelectMode SelectMode { get; set; }

        [field: SerializeField]
        public int UVChannel { get; set; }

        [field: SerializeField]
        public int[] UVIDs { get; set; } = new int[0];

        [field: SerializeField]
        public int[] Loops { get; set; } = new int[0];

        #endregion data

        /********************
         * Main
         ********************/
        #region main

        private void Select()
        {
            var uvids = new HashSet<int>();
            var loops = new HashSet<int>();
            // Plus and Subtract start from what is already selected, while Reset starts from
            // nothing.
            if (SelectMode == SelectMode.Plus || SelectMode == SelectMode.Subtract)
            {
                uvids.UnionWith(GetSelection().GetSelectedUVIDs());
                loops.UnionWith(GetSelection().GetSelectedLoopIDs());
            }

            // Everything is cleared here because the combined result is selected again below.
            GetSelection().DeselectAll();

            // A null array leaves the set unchanged, so it behaves like an empty input in every
            // mode.
            if (UVIDs != null)
            {
                if(SelectMode == SelectMode.Plus || SelectMode == SelectMode.Reset)
                {
                    uvids.UnionWith(UVIDs);
                }
                else if(SelectMode == SelectMode.Subtract)
                {
                    uvids.ExceptWith(UVIDs);
                }
            }

            if(Loops != null)
            {
                if (SelectMode == SelectMode.Plus || SelectMode == SelectMode.Reset)
                {
                    loops.UnionWith(Loops);
                }
                else if (SelectMode == SelectMode.Subtract)
                {
                    loops.ExceptWith(Loops);
                }
            }

            foreach(var uvid in uvids)
            {
                GetSelection().SelectUV(uvid);
            }
            // Each loop selects itself, then the UV of its own corner and the UV of the previous
            // loop on the recorded channel.
            foreach(var loopID in loops)
            {
                GetSelection().SelectLoopOnly(loopID);
                var uvlh = new EdLoopHelper(GetEdMesh(), loopID);
                GetSelection().SelectUV(uvlh.GetUVID(UVChannel));
                GetSelection().SelectUV(uvlh.GetPrevLoopUVID(UVChannel));
            }

            // Copies the UV selection built above onto the mesh.
            GetSelection().SyncUVSelectionToMesh();
        }
        #endregion main

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            StoreOriginalElementIDs();
            Select();
            base.OnExecute(commandContext);
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            RevertSelection();
        }

        private ElemUVSelectionCommand() { }
        /// <param name="modelerMesh">Editable mesh to apply selection</param>
        /// <param name="inSelectedUVs">null을 주면 empty 취급 (reset, &-, | 에 따라 다름)</param>
        /// <param name="inSelectedLoops">null을 주면 empty 취급 (reset, &-, | 에 따라 다름)</param>
        /// <param name="inSelectedFaces">null을 주면 empty 취급 (reset, &-, | 에 따라 다름)</param>
        public ElemUVSelectionCommand(CyneZaEditableMesh modelerMesh, IEnumerable<int> inSelectedUVs = null, IEnumerable<int> inSelectedLoops = null, IEnumerable<int> inSelectedFaces = null, SelectMode inSelectMode = SelectMode.Reset)
        {
            ModelerMesh = modelerMesh ?? throw new ArgumentNullException(nameof(modelerMesh));
            // The channel is taken when the command is built, so executing it later uses that
            // channel even if the selection's channel has since changed.
            UVChannel = GetSelection().UVChannel;

            if (inSelectedUVs != null)
                UVIDs = inSelectedUVs.ToArray();
            else
                UVIDs = null;

            if (inSelectedLoops != null)
                Loops = inSelectedLoops.ToArray();
            else
                Loops = null;


            // When faces are given, their loops replace any loops passed directly. If none of the
            // faces is unwrapped on the channel, Loops becomes an empty array rather than null.
            if (inSelectedFaces != null)
            {
                var loopHashSet = new HashSet<int>();
                foreach (var faceID in inSelectedFaces)
                {
                    var faceHelper = new EdFaceHelper(GetEdMesh(), faceID);
                    if (faceHelper.GetUnwrappedChannel(UVChannel))
                    {
                        loopHashSet.UnionWith(faceHelper.GetAllLoopList());
                    }
                }
                Loops = loopHashSet.ToArray();
            }

            SelectMode = inSelectMode;
        }
    }
}

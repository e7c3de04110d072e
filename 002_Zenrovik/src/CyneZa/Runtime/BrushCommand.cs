/*
 * Base of the sculpt brushes (standard, move, pinch, flatten, smooth, relax). Like the colour and
 * bone-weight brushes it works through the command's shelf: a dab names the vertices under the
 * brush and a strength for each (VertexIDs and Strengths, parallel; given to the constructor, set
 * as properties, or handed over by Assign during a stroke), and the shelf's ModifyElement stage
 * backs those vertices up, runs the brush's ProcessBrush on them with each strength passed through
 * the fall-off curve, and records them for undo. ProcessBrush returns true when the dab is spent,
 * which empties the vertex list as the other brushes do; the move brush returns false to keep its
 * grabbed vertices for the next translation. Executing the command applies the dab it was given.
 */
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public abstract class BrushCommand : EdMeshShelfCommand, IEdMeshShelfExecutor
    {
        [field: SerializeField]
        public int[] VertexIDs { get; set; }

        [field: SerializeField]
        public float[] Strengths { get; set; }

        /// <summary>
        /// Maps a strength of 0..1 to the strength the brush applies; none applies it as it is.
        /// </summary>
        public AnimationCurve FallOff { get; set; }

        public override EdBuildHint BuildHint => EdBuildHint.MeshAll;

        protected BrushCommand()
        {
        }

        protected BrushCommand(int[] vertexIDs, float[] strengths, AnimationCurve fallOff)
        {
            VertexIDs = vertexIDs;
            Strengths = strengths;
            FallOff = fallOff;
        }

        /// <summary>
        /// Moves the given vertices of edMesh; strength i belongs to vertex i.
        /// </summary>
        protected abstract bool ProcessBrush(EdMesh edMesh, int[] newVertices, float[] newStrengths);

        /// <summary>
        /// One dab of a stroke: the vertices under the brush and their strengths, applied by the
        /// next UpdateMesh.
        /// </summary>
        public void Assign(int[] vertexIDs, float[] strengths)
        {
            GetShelf().SetShelfStageClear(EdMeshShelf.ShelfStage.ModifyElement);
            VertexIDs = vertexIDs;
            Strengths = strengths;
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            base.OnExecute(commandContext);
            if (!commandContext.IsRedoing && VertexIDs != null)
            {
                SetShelfStageClear(EdMeshShelf.ShelfStage.ModifyElement);
                UpdateMesh();
            }
        }

        bool IEdMeshShelfExecutor.IsShelfOnly => true;

        void IEdMeshShelfExecutor.InitailizeShelf()
        {
        }

        void IEdMeshShelfExecutor.KillElement()
        {
        }

        void IEdMeshShelfExecutor.CreateElement()
        {
        }

        void IEdMeshShelfExecutor.ModifyElement()
        {
            if (VertexIDs == null)
                return;

            var shelf = GetShelf();
            foreach (int vertexID in VertexIDs)
            {
                shelf.BackupVertex(vertexID);
            }
            float[] strengths = Strengths.Select(s => FallOff != null ? FallOff.Evaluate(s) : s).ToArray();
            bool spent = ProcessBrush(shelf.GetEdMesh(), VertexIDs, strengths);
            shelf.RecordVertices(VertexIDs);
            if (spent)
            {
                VertexIDs = null;
                Strengths = null;
            }
        }
    }
}

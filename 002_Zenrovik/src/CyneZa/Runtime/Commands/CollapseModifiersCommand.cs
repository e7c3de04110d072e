/*
 * Collapses the modifier stack, from a given modifier to the end, into the source mesh, and can
 * undo it. The first execution snapshots the enabled modifiers from that index onward with their
 * positions, the current selection, and a copy of the source mesh; redo reuses that snapshot.
 * Execution copies the collapsed result into the source mesh and removes those enabled modifiers.
 * Undo copies the snapshot mesh back and reinserts them.
 */
using UnityEngine;


namespace Zenrovik.CyneZa.Runtime.Commands
{
    public sealed class CollapseModifiersCommand : UMXModifierCommandBase
    {
        [SerializeReference]
        private UMXModifier[] oldModifiers;

        [SerializeField]
        private int[] oldModifiersIndices;
        [SerializeField]
        private int oldCurrentIndex = -1;

        [SerializeField]
        public EdMesh oldMesh;

        [Zenrovik.UModeler.Models.ValidationNotNull]
        [field: SerializeReference]
        public UMXModifier Modifier { get; set; }

        public override EdBuildHint BuildHint => EdBuildHint.All;
        protected override void OnExecute(UMXCommandContext commandContext)
        {
            var modeler = ModelerMesh;
            var modifiers = Modifiers;

            int index = Modifier.Index;

            // Redo skips the capture, so the snapshot keeps the state from before the first run.
            if (!commandContext.IsRedoing)
            {
                oldCurrentIndex = modifiers.CurrentIndex;
                System.Collections.Generic.List<UMXModifier> list = new System.Collections.Generic.List<UMXModifier>();
                System.Collections.Generic.List<int> keepIndices = new System.Collections.Generic.List<int>();
                for (int i = index; i < modifiers.Count; i++)
                {
                    if (modifiers[i].IsEnabled)
                    {
                        keepIndices.Add(i);
                        list.Add(modifiers[i]);
                    }
                }

                oldModifiers = list.ToArray();
                oldModifiersIndices = keepIndices.ToArray();
                // Taken before the source mesh is overwritten below.
                oldMesh = CloneMesh(modeler);
            }

            // Deselect before removing, since the collection refuses to remove the current item.
            modifiers.CurrentIndex = -1;

            var sourceMesh = modeler.SourceMesh.GetEdMesh();
            {
                var collapsedMesh = modeler.GetCollapseMesh(index);
                // Copies the collapsed result into the source mesh; Clone writes into its
                // argument, as CloneMesh shows.
                collapsedMesh.Clone(sourceMesh);
            }

            // Walks backwards so earlier indices stay valid while removing; disabled modifiers
            // stay where they are.
            for (int i = modifiers.Count - 1; i >= index; i--)
            {
                if (modifiers[i].IsEnabled)
                    modifiers.RemoveAt(i);
            }
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            var modeler = ModelerMesh;
            var modifiers = Modifiers;

            var sourceMesh = modeler.SourceMesh.GetEdMesh();
            oldMesh.Clone(sourceMesh);

            modifiers.CurrentIndex = -1;

            // Reinserting in ascending order rebuilds the original order. With enabled modifiers
            // at 2 and 4 and a disabled one at 3, the disabled one ends up at 2; inserting at 2
            // and then at 4 puts all three back.
            for (int i = 0; i < oldModifiersIndices.Length; i++)
            {
                modifiers.Insert(oldModifiersIndices[i], oldModifiers[i]);
            }

            modifiers.CurrentIndex = oldCurrentIndex;
        }

        static EdMesh CloneMesh(CyneZaEditableMesh modelerMesh)
        {
            EdMesh mesh = ScriptableObject.CreateInstance<EdMesh>();

            modelerMesh.SourceMesh.GetEdMesh().Clone(mesh);

            return mesh;
        }
    }
}

/*
 * Runs an edit through an EdMeshShelf, a ScriptableObject created on the first execution and bound
 * to the command's mesh and to the command itself as executor. On redo the shelf is replayed with
 * Redo, and on undo it is reverted with Undo. UpdateMesh refreshes the shelf and, when another
 * shelf command is chained after this one, hands that command this command's stage, clears its
 * shelf first and executes it again afterwards. The current stage also chooses the build hint that
 * UpdateMesh passes to the modeler's SetDirty.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime {
    public class EdMeshShelfCommand : UMXModelerCommandBase
    {
        [field: SerializeField]
        public EdMeshShelf edMeshShelf { get; set; } = null;
        [field: SerializeField]
        public EdMeshShelfCommand edMeshAfterShelfCommand { get; set; } = null;

        protected EdMeshShelf GetShelf() { return this.edMeshShelf; }
        public EdMeshShelf.ShelfStage GetShelfStageClear()
        {
            return this.GetShelf().GetShelfStageClear();
        }

        public EdMeshShelfCommand()
        {

        }

        /// <summary>
        /// Shared by every instance, it holds the shelf most recently created by a first execution
        /// that was not a redo.
        /// </summary>
        public static EdMeshShelf LastShelf;

        public override void RestoreData()
        {
        }

        public void SetAfterShelfCommand(EdMeshShelfCommand edMeshAfterShelfCommand)
        {
            this.edMeshAfterShelfCommand = edMeshAfterShelfCommand;
        }

        protected virtual void SetShelfStageClear(EdMeshShelf.ShelfStage shelfStage)
        {
            this.GetShelf().SetShelfStageClear(shelfStage);
        }
        public virtual void UpdateMesh()
        {
            // The chained shelf gets this stage and is cleared before this shelf updates, then
            // executed only after it, so it works from the updated result.
            if(edMeshAfterShelfCommand != null)
            {
                edMeshAfterShelfCommand.SetShelfStageClear(this.GetShelfStageClear());
                edMeshAfterShelfCommand.GetShelf().StageClear();
            }
            this.GetShelf().UpdateShelf();

            if (edMeshAfterShelfCommand != null)
            {
                edMeshAfterShelfCommand.GetShelf().Execute();
            }
            this.GetModeler().SetDirty(this.ModificationType, this.BuildHint, this.GetEdMesh());
        }

        public override EdBuildHint BuildHint
        {
            get
            {
                switch (this.GetShelfStageClear())
                {
                    case EdMeshShelf.ShelfStage.Initailize:
                    case EdMeshShelf.ShelfStage.Backup:
                    case EdMeshShelf.ShelfStage.CreateElement:
                        return EdBuildHint.Indices;
                    case EdMeshShelf.ShelfStage.ModifyElement:
                        return EdBuildHint.MeshAll;
                    default:
                        return EdBuildHint.None;
                }
            }
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {           
            // A null shelf marks the first execution; later executions reuse the stored shelf and
            // only act when redoing.
            if (this.edMeshShelf == null)
            {
                this.edMeshShelf = ScriptableObject.CreateInstance<EdMeshShelf>();
                this.edMeshShelf.SetEdMesh(this.GetEdMesh());
                this.edMeshShelf.SetExecutor(this as IEdMeshShelfExecutor);
                if (!commandContext.IsRedoing)
                    LastShelf = this.edMeshShelf;
            }
            else
            {
                if(commandContext.IsRedoing)
                {
                    this.edMeshShelf.Redo();
                }
            }
        }
        protected override void OnUndo(UMXCommandContext commandContext)
        {
            if (this.edMeshShelf != null)
            {
                this.edMeshShelf.Undo();
            }
        }
    }
}

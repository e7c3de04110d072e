/*
 * Supplies the shared lifecycle for commands that edit a modeler's editable mesh. Before execution
 * it records the source mesh and lets subclasses back up data. After execution it marks the build
 * object and the modeler dirty using ModificationType and BuildHint, and on redo it also queues a
 * late mesh rebuild. After undo it restores the mesh from edMeshBackup, queues the rebuild and
 * marks the modeler dirty. The mesh reference is stored with its instance ID and scene handle so
 * it can be found again.
 */
using System.Diagnostics.Contracts;
using UnityEngine;
using UnityEngine.Rendering;

namespace Zenrovik.CyneZa.Runtime
{
    public abstract class UMXModelerCommandBase : UMXCommand, ICommandPrefabModel
    {
        /// <summary>
        /// Snapshot that RestoreData writes back into the mesh on undo.
        /// </summary>
        [SerializeField]
        private EdMeshBackup edMeshBackup = new EdMeshBackup();
        [field: SerializeField]
        public SourceMesh sourceMesh { get; set; }

        [SerializeField] CyneZaEditableMesh modelerMesh;
        [SerializeField] int modelerMeshInstanceID;
        [SerializeField] int sceneHandleIndex;

        public virtual void RestoreData()
        {
            if (GetEdMesh() != null)
            {
                GetEdMesh().Restore(edMeshBackup);
            }
        }

        [Zenrovik.UModeler.Models.ValidationNotNull]
        public CyneZaEditableMesh ModelerMesh
        {
            set
            {
                modelerMesh = value;
                // Instance ID 0 records that there is no mesh, which the getter treats as nothing
                // to look up.
                modelerMeshInstanceID = value?.GetInstanceID() ?? 0;
                if (modelerMesh?.gameObject != null) {
                    sceneHandleIndex = modelerMesh.gameObject.scene.handle;
                }
            }
            get
            {
                // A destroyed object that is still referenced is returned as is. Only a true null
                // with a stored instance ID triggers FindByInstanceID, and the result is cached.
                if (modelerMesh == null)
                {
                    if (!object.ReferenceEquals(modelerMesh, null))
                    {
                        return modelerMesh;
                    }
                    if (modelerMeshInstanceID != 0)
                    {
                        modelerMesh = CyneZaEditableMesh.FindByInstanceID(modelerMeshInstanceID);
                    }
                }
                return modelerMesh;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public EdMeshBackup EdMeshBackup
        {
            get { return edMeshBackup; }
        }

        protected virtual EdMesh GetEdMesh()
        {
            return ModelerMesh != null ? ModelerMesh.GetEdMesh() : null;
        }
        public CyneZaEditableMesh GetModeler()
        {
            return ModelerMesh;
        }

        protected EdElemSelection GetSelection()
        {
            return ModelerMesh.GetSelection();
        }

        public virtual UMXCommandModificationType ModificationType
        {
            get { return UMXCommandModificationType.EdMesh; }
        }

        public virtual EdBuildHint BuildHint
        {
            get { return EdBuildHint.None; }
        }

        protected override void OnPreExecute()
        {
            SourceMeshBackup();
            BackupData();

            base.OnPreExecute();
            PreUndoRedo();
        }
        void SourceMeshBackup()
        {
            // The source mesh is taken only once; later runs keep the stored one.
            if (sourceMesh == null)
            {
                sourceMesh = GetModeler().SourceMesh;
            }
        }
        protected override void OnPreUndo()
        {
            base.OnPreUndo();

            PreUndoRedo();
        }

        public virtual void BackupData()
        {
        }

        public virtual bool Verify()
        {
            return true;
        }

        void PreUndoRedo()
        {
            // Only logs, telling a true null reference apart from a destroyed Unity object that
            // compares equal to null; it never stops the command.
            if (ModelerMesh == null)
            {
                if (object.ReferenceEquals(ModelerMesh, null))
                {
                    Debug.LogError("modeler is Really null. " + GetType().FullName + ".PreUndoRedo");
                    return;
                }
                Debug.LogWarning("modeler is Fake null. " + GetType().FullName + ".PreUndoRedo");
                return;
            }
        }

        protected override void OnPostExecute(UMXCommandContext commandContext)
        {
            base.OnPostExecute(commandContext);
            // A late rebuild is queued only on redo; a first execution marks things dirty without
            // queuing.
            if (commandContext.IsRedoing)
            {
                EnqueueLateEdMeshBuilding();
            }
            if (GetModeler() != null)
            {
                GetBuildObject().SetDirty(ModificationType, BuildHint);
                GetModeler().SetDirty(ModificationType, BuildHint,GetEdMesh());
            }
        }
        internal override void OnPostUndo()
        {
            base.OnPostUndo();
            RestoreData();
            EnqueueLateEdMeshBuilding();
            if (GetModeler() != null)
            {
                GetModeler().SetDirty(ModificationType, BuildHint, GetEdMesh());
            }
        }
        public virtual IUMXBuildObject GetBuildObject()
        {
            return GetModeler().SourceMesh;
        }
        public virtual void EnqueueLateEdMeshBuilding()
        {
            // Requires the EdMesh flag in ModificationType and a modeler that is present.
            if ((ModificationType & UMXCommandModificationType.EdMesh) == UMXCommandModificationType.EdMesh && GetModeler() != null)
            {
                UMXLateProcessor.EnqueueLateEdMeshBuilding(GetModeler(), GetBuildObject(), ModificationType,
                    BuildHint);
            }
        }
        int ICommandPrefabModel.GetSceneHandleIndex()
        {
            return sceneHandleIndex;
        }
    }
}

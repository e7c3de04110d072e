/*
 * Moves a set of Transforms as one undoable step, keeping two world-space snapshots per transform.
 * One is a backup of the pose at first execution, the other the latest moved pose. First execution
 * fills both. UpdateTransform then moves one transform and refreshes every moved snapshot. Redo
 * reapplies the moved snapshots and undo the backups. The command changes only Transforms and
 * reports None as its modification type.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public class TranslateTransformsCommand : UMXModelerCommandBase
    {
        [UnityEngine.SerializeField] UMXTRS[] umxBackUpTRS;
        [UnityEngine.SerializeField] public UnityEngine.Transform[] Transforms;
        [UnityEngine.SerializeField] UMXTRS[] umxTranslateTRS;
        public override UMXCommandModificationType ModificationType => UMXCommandModificationType.None;

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            // Execution must come before any UpdateTransform call. If it ran afterwards, this
            // branch would capture the already moved pose as the backup, and undo would restore
            // nothing.
            if (!commandContext.IsRedoing)
            {
                for (int i = 0; i < Transforms.Length; ++i)
                {
                    umxBackUpTRS[i].GetTransformData(Transforms[i]);
                    umxTranslateTRS[i].GetTransformData(Transforms[i]);
                }
            }
            else
            {
                for (int i = 0; i < Transforms.Length; ++i)
                    umxTranslateTRS[i].SetTransformData(Transforms[i]);
            }
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            for (int i = 0; i < Transforms.Length; ++i)
                umxBackUpTRS[i].SetTransformData(Transforms[i]);
        }

        public TranslateTransformsCommand(UnityEngine.Transform[] inTransforms)
        {
            // Clones the array, so later changes to the caller's array do not change which
            // transforms the command holds.
            Transforms = inTransforms.Clone() as UnityEngine.Transform[];
            umxBackUpTRS = new UMXTRS[Transforms.Length];
            umxTranslateTRS = new UMXTRS[Transforms.Length];
        }

        public void UpdateTransform(UnityEngine.Transform inTransform, UnityEngine.Vector3 pos, UnityEngine.Quaternion rot)
        {
            int settingTransformIndex = System.Array.IndexOf(Transforms, inTransform);
            // A transform not in the array is logged and ignored, and no snapshot changes.
            if (settingTransformIndex == -1)
            {
                UnityEngine.Debug.LogError(string.Format("{0} : {1} is not contains.", nameof(TranslateTransformsCommand), inTransform));
                return;
            }
            Transforms[settingTransformIndex].position = pos;
            Transforms[settingTransformIndex].rotation = rot;
            UpdateTransform();
        }

        void UpdateTransform()
        {
            for (int i = 0; i < Transforms.Length; ++i)
                umxTranslateTRS[i].GetTransformData(Transforms[i]);
        }
    }
}

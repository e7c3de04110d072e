/*
 * A ScriptableObject snapshot of a rig. It holds the model, root bone and skinned renderer root
 * bone transforms, per-bone backups, two sets of pose TRS for all bones, and bind poses.
 * Path-based names are stored alongside the Transform references. RiggingBoneBackup is a single
 * node linked to others by parentIndex and childrenIndices.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{

    [System.Serializable]
    public class RiggingDataBackup : ScriptableObject
    {
        [SerializeField] public Transform modelTransform;
        [SerializeField] public Transform rootBone;
        [SerializeField] public Transform skinnedMeshRendererRootBone;

        [SerializeField] public RiggingBoneBackup rootRiggingBone;
        [SerializeField] public List<RiggingBoneBackup> riggingBoneList;
        [SerializeField] public UMXTRS[] AllBonesPoseTRS;
        [SerializeField] public UMXTRS[] AllBonesPoseLocalTRS;

        [SerializeField] public Transform[] allBonesTransform;
        [SerializeField] public RiggingExtraDataCollection[] RiggingDataCollection;

        [SerializeField] public RiggingAllTransformPathData AllTransformNames;
        [SerializeField] public PathData rootBoneName;
        [SerializeField] public PathData skinnedMeshRendererRootBoneName;

        [SerializeField] public Matrix4x4[] bindBonesPose;
        [SerializeField] public PathData[] bindBonesName;
    }

    [System.Serializable]
    public class RiggingBoneBackup
    {
        [SerializeField] public bool isSelected;

        [SerializeField] public Matrix4x4 matrix;
        [SerializeField] public Transform transform;

        /// <summary>
        /// Both fields stay at -1 until assigned.
        /// </summary>
        [SerializeField] public int depth = -1;
        [SerializeField] public int parentIndex = -1;

        [SerializeField] public List<int> childrenIndices = new();
    }
}

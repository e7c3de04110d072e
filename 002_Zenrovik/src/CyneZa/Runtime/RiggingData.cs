/*
 * Holds a skinned model's rigging state: the root transforms, an ordered array of bone Transforms,
 * world and local pose data for each bone, path names for every bone, extra data for each bone, a
 * bone tree and guide data for bone building. A bone is identified by its index into
 * allBonesTransform. The pose arrays, AllTransformNames.allBonesPoseName and the extra-data array
 * are kept parallel to that array, and UpdateExtraData and the AllBonesPoseLocalTRS getter resize
 * arrays that fall out of step. After loading or duplication, InitRootBoneName resolves the roots
 * from stored path names, then InitTransformsFromBoneNames and BuildBoneTree fill in the bones
 * under rootBone. Copy, Clone, backup and restore, and Remapping move this state between
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using Zenrovik.CyneZa.Runtime;

namespace Zenrovik.CyneZa.Runtime
{
	[Serializable]
	public class RiggingData
	{
		/// <summary>
		/// Anchor for the root-bone and skinned-mesh-root path names, which are stored relative to
		/// it.
		/// </summary>
		[SerializeField]
		public Transform modelTransform;

		/// <summary>
		/// Top of the bone hierarchy; bone path names in allBonesPoseName are resolved relative to
		/// it, and SetTranform falls back to modelTransform when given null.
		/// </summary>
		[SerializeField]
		private Transform rootBone;

		/// <summary>
		/// Kept at or under rootBone by SetSkinnedMeshRendererRootTranform and read through
		/// SkinnedMeshRendererRootBone, which falls back to rootBone when this is null.
		/// </summary>
		[SerializeField]
		private Transform skinnedMeshRendererRootBone;

		/// <summary>
		/// Pose data for each bone, derived in RebindDefaultPoses from bone.worldToLocalMatrix *
		/// rootBone.localToWorldMatrix and indexed like allBonesTransform; FormerlySerializedAs
		/// lets assets saved under the older field name still load into it.
		/// </summary>
		[SerializeField, FormerlySerializedAs("bindAllPosesTRS")]
        public UMXTRS[] AllBonesPoseTRS;

		/// <summary>
		/// Local position, rotation and scale of each bone at bind time; its length must follow
		/// AllBonesPoseTRS, and the AllBonesPoseLocalTRS getter regenerates it when the two lengths
		/// differ.
		/// </summary>
		[SerializeField]
		private UMXTRS[] allBonesPoseLocalTRS;

		/// <summary>
		/// Bone index space of the rig: poses, names, extra data and remapped vertex weight indices
		/// all refer to positions in this array.
		/// </summary>
		[SerializeField, FormerlySerializedAs("bindAllTransform")]
		private Transform[] allBonesTransform;

		/// <summary>
		/// One extra-data holder for each entry of AllTransformNames.allBonesPoseName; resized or
		/// filled by UpdateExtraData.
		/// </summary>
		[SerializeField]
		private RiggingExtraDataCollection[] riggingExtraDataCollection = null;

		[SerializeField,FormerlySerializedAs("bindAllPosesNames")]
		public PathData[] allBonesPoseName;

        [SerializeField]
        public RiggingAllTransformPathData AllTransformNames;

        [SerializeField]
        public PathData rootBoneName;

        [SerializeField, FormerlySerializedAs("bindPoses")]
		public Matrix4x4[] bindBonesPose;

		/// <summary>
		/// Bone paths relative to a root, set by SetBindBonesName and consumed, then cleared, by
		/// ReindexBindBones.
		/// </summary>
		[SerializeField, FormerlySerializedAs("boneNames")]
		public PathData[] bindBonesName;

		[SerializeField]
		private RiggingBoneTree boneTree = new RiggingBoneTree();

        [SerializeField]
        private AvatarData avatarData = new AvatarData();

        /// <summary>
        /// Guide data for bone building, created on first access through the boneBuildData
        /// property.
        /// </summary>
        [SerializeField]
		private BoneBuildData _boneBuildData = null;


        /// <summary>
        /// Keeps the current skinned-mesh root, which is then checked again against the new
        /// rootBone.
        /// </summary>
        public void SetTranform(Transform inModelTransform, Transform inRootBone)
        {
            SetTranform(inModelTransform, inRootBone, skinnedMeshRendererRootBone);
        }

        /// <summary>
        /// Order matters here: rootBone must be set before the skinned root is validated against
        /// it, and both roots must be set before SetAllBones rebuilds the names from the hierarchy.
        /// </summary>
        public void SetTranform(Transform inModelTransform, Transform inRootBone, Transform inSkinnedMeshRendererRootBoneRootBone)
        {
            modelTransform = inModelTransform;
            rootBone = inRootBone;

            if (rootBone == null)
            {
                // A null root bone makes the model itself the root, so later path lookups start
                // from the model.
                rootBone = modelTransform;
            }

            SetSkinnedMeshRendererRootTranform(inSkinnedMeshRendererRootBoneRootBone);
            SetAllBones();
        }

        public void SetSkinnedMeshRendererRootTranform(Transform inSkinnedMeshRendererRootBoneRootBone)
        {
            skinnedMeshRendererRootBone = inSkinnedMeshRendererRootBoneRootBone;

            // Transform.IsChildOf also accepts the transform itself, so passing rootBone keeps it;
            // a null value, or one outside the root's hierarchy, falls back to rootBone.
            if (skinnedMeshRendererRootBone == null || skinnedMeshRendererRootBone.IsChildOf(rootBone) == false)
            {
                skinnedMeshRendererRootBone = rootBone;
            }

            // Both names are stored relative to modelTransform, so InitRootBoneName can find the
            // roots again after a reload.
            AllTransformNames.SetRootBoneName(
                PathData.GetRelativePath(modelTransform, rootBone),
                PathData.GetRelativePath(modelTransform, SkinnedMeshRendererRootBone));
        }

        /// <summary>
        /// Raised by Copy when either root Transform changes, and raised on every call to
        /// RestoreRiggingData.
        /// </summary>
        public event EventHandler RiggingRootBoneChanged;

        public Transform RootBone
        {
            get { return rootBone; }
        }

        public Transform SkinnedMeshRendererRootBone
        {
            get
            {
                // Lazily falls back to rootBone and stores it, so a serialized null becomes the
                // root on the first read.
                if(skinnedMeshRendererRootBone == null)
                {
                    skinnedMeshRendererRootBone = rootBone;
                }
                return skinnedMeshRendererRootBone;
            }
        }

        public RiggingBoneTree BoneTree
        {
            get { return boneTree; }
        }

		public void BuildBoneTree()
		{
            // RebindDefaultPoses reads the RiggingBones list of this tree, so the tree must be
            // rebuilt first when the hierarchy under rootBone changes.
            boneTree.BuildBoneTree(rootBone);
        }

        public Transform[] AllBonesTransform
        {
            get { return allBonesTransform; }
        }

        public int AllBonesPoseLocalTRSLength
        {
            // Raw length without the regeneration that the AllBonesPoseLocalTRS getter can
            // trigger; 0 when the array is null.
            get { return allBonesPoseLocalTRS?.Length ?? 0; }
        }

        public UMXTRS[] AllBonesPoseLocalTRS
        {
            get
            {
                // Comparing the nullable lengths also regenerates when exactly one of the arrays
                // is null; when both are null they compare equal and null is returned.
                int? l = this.AllBonesPoseTRS?.Length;
                int? p = this.allBonesPoseLocalTRS?.Length;
                if (l != p)
                {
                    RegenarationLocalTrasnform();
                }

                return this.allBonesPoseLocalTRS;
            }
        }

        public AvatarData AvatarData
        {
            get { return avatarData; }
        }

        public void SetBindBonesName(Transform anotherRootBone, List<Transform> boneTransforms)
        {
            // Stores each bone's path relative to the given root instead of rootBone; the result
            // replaces the whole array.
            int count = boneTransforms.Count;
            bindBonesName = new PathData[count];
            for (int i = 0; i < count; i++)
            {
                bindBonesName[i] = PathData.GetRelativePath(anotherRootBone, boneTransforms[i]);
            }
        }


        public void SetBindBonesName(List<Transform> boneTransforms)
        {
            int count = boneTransforms.Count;
            bindBonesName = new PathData[count];
            for (int i = 0; i < count; i++)
            {
                bindBonesName[i] = PathData.GetRelativePath(rootBone, boneTransforms[i]);
            }
        }

        /// <summary>
        /// Builds the same rootBone-relative paths as SetBindBonesName and returns them instead of
        /// storing them.
        /// </summary>
        public PathData[] GetBonesPathData(List<Transform> boneTransforms)
        {
            PathData[] paths = new PathData[boneTransforms.Count()];
            for (int i = 0; i < paths.Length; i++)
            {
                paths[i] = PathData.GetRelativePath(rootBone, boneTransforms[i]);
            }
            return paths;
        }

        public void SetAllBones()
        {
            // Names are rebuilt first because UpdateExtraData sizes the extra-data array from
            // AllTransformNames.allBonesPoseName.
            AllTransformNames.MakeAllBoneNames(modelTransform, rootBone, SkinnedMeshRendererRootBone);
            UpdateExtraData();
        }

        /// <summary>
        /// Bone index 를 찾는다. 
        /// UModeler data의 원본인 Transform 배열에서 index를 찾는다. 
        /// </summary> 
        public int GetBoneIndex(Transform targetBone)
        {
            // -1 covers both a rig that is not set up yet and a bone outside the rig; IndexOf
            // compares Transforms by reference.
            if (rootBone == null || allBonesTransform == null)
                return -1;

            return Array.IndexOf(allBonesTransform, targetBone);
        }

        /// <summary>
        /// Bone index 를 찾는다. 
        /// UModeler data의 원본인 Transform 배열에서 index를 찾는다. 
        /// </summary>
        public int GetBoneIndex(string name)
        {
            // Searches the stored names rather than Transforms, so it does not depend on the bone
            // array having been resolved.
            return AllTransformNames.IndexOf(name);
        }

        public int FindUMXTRSIndex(PathData newBoneName)
        {
            return AllTransformNames.IndexOf(newBoneName);
        }

        int GetChildBoneCounts(Transform searchTransform)
        {
            // Counts the transform itself plus every descendant recursively: a root with two
            // children that each have one child gives 1 + (1 + 1) + (1 + 1) = 5.
            int count = 1;
            for (int i = 0; i < searchTransform.childCount; i++)
            {
                count += GetChildBoneCounts(searchTransform.GetChild(i));
            }
            return count;
        }

        public void ResetEnvelopes(int index)
        {
        }

        public UMXTRS[] GetPosesData()
        {
            // Requires allBonesTransform to be set; it snapshots each bone's current local
            // transform data, in bone-index order, into a new array.
            UMXTRS[] result = new UMXTRS[allBonesTransform.Length];
            for (int i = 0; i < allBonesTransform.Length; i++)
            {
                result[i].GetTransformLocalData(allBonesTransform[i]);
            }
            return result;
        }

        /// <summary>
        /// rootbone 트리에 변화가 생기면 bind poses 를 다시 잡는다. 
        /// </summary> 
        public void RebindDefaultPoses()
        {
            // Without a root bone nothing is rebuilt, and all arrays keep their old contents.
            if (rootBone != null)
            {
                // Tree order defines the new bone indices. The Transform and pose arrays are
                // reallocated at that size before AllocAllBonesPoseLocalTRS, because that method
                // sizes the local array from AllBonesPoseTRS; this keeps the AllBonesPoseLocalTRS
                // getter used in the loop from regenerating the array from the old bones.
                allBonesTransform = new Transform[boneTree.RiggingBones.Count];
                AllBonesPoseTRS = new UMXTRS[boneTree.RiggingBones.Count];
                AllocAllBonesPoseLocalTRS();

                UMXTRS defaultRootLocalPose = new UMXTRS();
                defaultRootLocalPose.GetTransformData(rootBone); // 초기에 리깅 할때 리깅 대상 캐릭터의 tpose 설정이 되어있다.                
                RiggingBoneTree.RiggingBone q;
                for (int i = 0; i < boneTree.RiggingBones.Count; i++)
                {
                    q = boneTree.RiggingBones[i];
                    allBonesTransform[i] = q.transform;
                    // The usual skinning bind matrix maps root-bone space into the bone's local
                    // space, so the stored pose does not depend on where the model sits in the
                    // world.
                    AllBonesPoseTRS[i].GetTransformData(allBonesTransform[i].worldToLocalMatrix * rootBone.localToWorldMatrix);
                    AllBonesPoseLocalTRS[i].GetTransformLocalData(allBonesTransform[i]);
                }
                defaultRootLocalPose.SetTransformData(rootBone); // 캐릭터를 다시 원래 포지션으로 돌려준다. 
                AllTransformNames.SetRootBoneName(
                    PathData.GetRelativePath(modelTransform, rootBone),
                    PathData.GetRelativePath(modelTransform, SkinnedMeshRendererRootBone));

                // Names are rebuilt from the same tree that ordered the arrays above, and only
                // then is extra data resized to match them.
                AllTransformNames.SetAllBoneNames(boneTree);
                UpdateExtraData();
            }
        }

        public void RegenarationLocalTrasnform()
        {
            this.AllocAllBonesPoseLocalTRS();
            // Rebuilds the local poses from the current bone Transforms. The loop condition
            // compares against a nullable length, which is false when AllBonesTransform is null,
            // so nothing is read in that case.
            for (int i = 0; i < (this.AllBonesTransform?.Length); i++)
            {
                this.AllBonesPoseLocalTRS[i].GetTransformLocalData(this.AllBonesTransform[i]);
            }
        }

        public void AllocAllBonesPoseLocalTRS()
        {
            // Sized from AllBonesPoseTRS so the two arrays stay parallel; it has 0 entries when
            // AllBonesPoseTRS is null.
            this.allBonesPoseLocalTRS = new UMXTRS[AllBonesPoseTRS?.Length ?? 0];
        }

        public void ResetAllBonesPoseLocalTRS()
        {
            // After this, the next AllBonesPoseLocalTRS read regenerates the array whenever
            // AllBonesPoseTRS is non-null.
            this.allBonesPoseLocalTRS = null;
        }

        public RiggingExtraDataCollection[] RiggingExtraDataCollection
        {
            get
            {
                // 런타임에선 Riggingdata에 수정이 없지만, 
                // editor에서는 riggingdata의 수정이 가능하기 때문에 bind 데이터를 만들때 수정된 크기로 다시 만든다. 
                // 크기 비교를 때문에 Allocation이 발생하겠지만, editor는 상관없다. 
                UpdateExtraData();
                return riggingExtraDataCollection;
            }
        }

        public void SetPoseTRS(PathData[] bonePathes, Matrix4x4[] defulatPoses, Transform[] bindSourceBones)
        {
            // Matches each incoming bone path against all bone names and overwrites that bone's
            // world and local pose; paths with no match are skipped. The three arrays are read in
            // parallel by i, so they need at least bonePathes.Length entries.
            for (int i = 0; i < bonePathes.Length; i++)
            {
                int index = AllTransformNames.IndexOf(bonePathes[i]);
                if (index != -1)
                {
                    AllBonesPoseTRS[index].GetTransformData(defulatPoses[i]);
                    this.AllBonesPoseLocalTRS[index].GetTransformLocalData(bindSourceBones[i]);
                }
            }
        }

        internal void InitExtraData(int dataCount)
        {
            riggingExtraDataCollection = new RiggingExtraDataCollection[dataCount];
        }

        protected void UpdateExtraData()
        {
            // A length change rebuilds the whole array with fresh entries and drops the old data:
            // 3 entries and 5 names give 5 new empty holders. A null name array compares unequal
            // and yields an empty array. When the lengths are equal, only null slots are filled.
            if (riggingExtraDataCollection == null || riggingExtraDataCollection.Length != AllTransformNames.allBonesPoseName?.Length)
            {
                RiggingExtraDataCollection[] newData = new RiggingExtraDataCollection[AllTransformNames.allBonesPoseName?.Length ?? 0];
                for (int i = 0; i < newData.Length; i++)
                {
                    newData[i] = new RiggingExtraDataCollection();
                }
                this.riggingExtraDataCollection = newData;
            }
            else
            {
                for (int i = 0; i < riggingExtraDataCollection.Length; i++)
                {
                    if (riggingExtraDataCollection[i] == null)
                    {
                        riggingExtraDataCollection[i] = new RiggingExtraDataCollection();
                    }
                }
            }
        }

		public void ResetPoses()
		{
			// Writes the stored local poses back onto the bone Transforms, one for each entry of
			// AllBonesPoseTRS.
			for(int i = 0; i < AllBonesPoseTRS.Length; i++)
			{
                AllBonesPoseLocalTRS[i].SetTransformLocalData(AllBonesTransform[i]);
            }
        }

        public HumanDescription? GetHumanDescription()
        {
            // Builds the description for a Unity humanoid Avatar, with one skeleton entry per bone
            // and one human mapping per matched bone. It returns null when any bone Transform is
            // unresolved or when two bones map to the same human bone.
            HumanDescription humanDescription = new HumanDescription();
            humanDescription.skeleton = new SkeletonBone[AllBonesTransform.Length];
            Dictionary<string, (string BoneName, HumanLimit HumanLimit)> humanSkeletonBone = new Dictionary<string, (string BoneName, HumanLimit HumanLimit)>();

            for (int i = 0; i < AllBonesTransform.Length; i++)
            {
                if (AllBonesTransform[i] == null)
                    return null;

                humanDescription.skeleton[i] = new SkeletonBone();
                // Stored avatar-skeleton data takes priority over the local pose captured at bind
                // time.
                AvatarSkeletonExtraData avatarSkeletonExtraData = this.RiggingExtraDataCollection[i].GetExtraData<AvatarSkeletonExtraData>();
                if (avatarSkeletonExtraData != null)
                {
                    humanDescription.skeleton[i].name = AllBonesTransform[i].name;
                    humanDescription.skeleton[i].position = avatarSkeletonExtraData.avatarSkeletonLocalTRS.position;
                    humanDescription.skeleton[i].rotation = avatarSkeletonExtraData.avatarSkeletonLocalTRS.rotation;
                    humanDescription.skeleton[i].scale = avatarSkeletonExtraData.avatarSkeletonLocalTRS.scale;
                }
                else
                {
                    humanDescription.skeleton[i].name = AllBonesTransform[i].name;
                    humanDescription.skeleton[i].position = AllBonesPoseLocalTRS[i].position;
                    humanDescription.skeleton[i].rotation = AllBonesPoseLocalTRS[i].rotation;
                    humanDescription.skeleton[i].scale = AllBonesPoseLocalTRS[i].scale;
                }
            }

            // Fallback table from common transform names to Unity human bone names, used only when
            // a bone has no explicit human-bone extra data; for example, a transform named
            // LeftUpLeg maps to LeftUpperLeg with default limits.
            Dictionary<string, string> mecanimBoneNames = new Dictionary<string, string>()
            {
                { "Hips", "Hips" },
                { "Spine", "Spine" },
                { "Chest", "Chest" },
                { "Neck", "Neck" },
                { "Head", "Head" },
                { "LeftShoulder", "LeftShoulder" },
                { "LeftUpperArm", "LeftUpperArm" },
                { "LeftLowerArm", "LeftLowerArm" },
                { "LeftHand", "LeftHand" },
                { "RightShoulder", "RightShoulder" },
                { "RightUpperArm", "RightUpperArm" },
                { "RightLowerArm", "RightLowerArm" },
                { "RightHand", "RightHand" },
                { "LeftUpLeg", "LeftUpperLeg" },
                { "LeftLeg", "LeftLowerLeg" },
                { "LeftFoot", "LeftFoot" },
                { "RightUpLeg", "RightUpperLeg" },
                { "RightLeg", "RightLowerLeg" },
                { "RightFoot", "RightFoot" },
            };

            bool mapDup = false;
            for (int i = 0; i < AllBonesTransform.Length; i++)
            {
                AvatarHumanBoneExtraData avatarHumanBoneExtraData = this.RiggingExtraDataCollection[i].GetExtraData<AvatarHumanBoneExtraData>();
                string humanName = String.Empty;
                HumanLimit humanLimit = new HumanLimit();
                humanLimit.useDefaultValues = true;

                // An explicit HumanBodyBones index takes priority and carries its own limits; -1
                // means no assignment.
                if (avatarHumanBoneExtraData != null && avatarHumanBoneExtraData.avatarHumanBoneIndex != -1)
                {
                    humanName = ((HumanBodyBones)avatarHumanBoneExtraData.avatarHumanBoneIndex).ToString();
                    humanLimit.min = avatarHumanBoneExtraData.Min;
                    humanLimit.max = avatarHumanBoneExtraData.Max;
                    humanLimit.center = avatarHumanBoneExtraData.Center;
                    humanLimit.axisLength = avatarHumanBoneExtraData.AxisLength;
                    humanLimit.useDefaultValues = avatarHumanBoneExtraData.UseDefaultValues;
                }
                else if (mecanimBoneNames.TryGetValue(AllBonesTransform[i].name, out string mecanimHumanName))
                {
                    humanName = mecanimHumanName.ToString();
                }

                if (!string.IsNullOrEmpty(humanName))
                {
                    // A duplicate does not stop the scan, so every overlap is logged before null
                    // is returned; the first bone to claim a human name keeps it in the map.
                    if (humanSkeletonBone.ContainsKey(humanName))
                    {
                        Debug.LogWarning(string.Format("The bones are overlapping. Bone [{0}] and Bone [{1}] are both assigned to Bone [{2}].", humanSkeletonBone[humanName].BoneName, AllBonesTransform[i].name, humanName));
                        mapDup = true;
                    }
                    else
                    {
                        humanSkeletonBone.Add(humanName, (AllBonesTransform[i].name, humanLimit));
                    }

                }
            }

            if (mapDup)
                return null;

            // One HumanBone for each distinct human name collected above.
            humanDescription.human = new HumanBone[humanSkeletonBone.Count];

            int j = 0;
            foreach (var s in humanSkeletonBone)
            {
                humanDescription.human[j] = new HumanBone();
                humanDescription.human[j].humanName = s.Key;
                humanDescription.human[j].boneName = s.Value.BoneName;
                humanDescription.human[j].limit = s.Value.HumanLimit;
                ++j;
            }

            return humanDescription;
        }

        public RiggingData Clone()
        {
            RiggingData clone = new RiggingData();
            clone.Copy(this);
            return clone;
        }


        public void Copy(RiggingData source)
        {
            // The event fires if either root Transform differs from the one held before copying.
            bool isRootBoneChanged = false;

            modelTransform = source.modelTransform;
            if (rootBone != source.rootBone)
            {
                isRootBoneChanged = true;
            }
            rootBone = source.rootBone;
            if (skinnedMeshRendererRootBone != source.skinnedMeshRendererRootBone)
            {
                isRootBoneChanged = true;
            }
            skinnedMeshRendererRootBone = source.skinnedMeshRendererRootBone;
            // Array.Clone makes shallow copies: Transform references and
            // RiggingExtraDataCollection objects are shared with the source, not duplicated.
            allBonesTransform = source.AllBonesTransform?.Clone() as Transform[];
            AllBonesPoseTRS = source.AllBonesPoseTRS?.Clone() as UMXTRS[];
            allBonesPoseLocalTRS = source.allBonesPoseLocalTRS?.Clone() as UMXTRS[];
            riggingExtraDataCollection = source.riggingExtraDataCollection?.Clone() as RiggingExtraDataCollection[];

            this.AllTransformNames.Copy(source.AllTransformNames);

            // The bone tree is copied only when a root exists; otherwise the previous tree stays
            // in place.
            if (rootBone != null)
            {
                this.boneTree.Copy(rootBone, source.boneTree);
            }

            if (isRootBoneChanged)
            {
                RiggingRootBoneChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public PathData GetRootBoneName()
        {
            return this.AllTransformNames.rootBoneName;
        }

        public PathData GetSkinnedMeshRendererRootBoneName()
        {
            return this.AllTransformNames.skinnedMeshRendererRootBoneName;
        }

        /// <summary>
        /// Editor를 위해 추가된 코드, Riggingdata가 Modeler의 UMXTRS값이 변경된 사항을 가지고 있는 상태를 찾아 Editor가 수정 되었는지 체크 한다.
        /// serialize할때 읽어 들인 rootbone이 가지고 있는 경로가 변경되었을 경우 true를 반환한다. 
        /// ReflashHeightLightAndPivotCenter
        /// </summary>
        public bool IsDetectChange(CyneZaEditableMesh modeler)
        {
            // As a side effect, it fills a missing modelTransform, rootBone or skinned root from
            // the modeler and the stored path names. It reports a change when a root cannot be
            // resolved, or when names rebuilt from the live hierarchy differ from the stored
            // AllTransformNames.
            if (modeler == null)
            {
                return false;
            }

            if (modelTransform == null)
            {
                modelTransform = modeler.transform;
            }
            
            if (rootBone == null)
            {
                rootBone = modelTransform.FindRelativeTransform(GetRootBoneName());
            }
            
            if (rootBone == null)
            {
                return true;
            }

            if (skinnedMeshRendererRootBone == null)
            {
                skinnedMeshRendererRootBone = modelTransform.FindRelativeTransform(GetSkinnedMeshRendererRootBoneName());
            }

            if (skinnedMeshRendererRootBone == null)
            {
                return true;
            }

            RiggingAllTransformPathData pathData = new RiggingAllTransformPathData();
            pathData.MakeAllBoneNames(modelTransform, rootBone, SkinnedMeshRendererRootBone);

            if (pathData.Equal(AllTransformNames) == false)
            {
                return true;
            }
            return false;
        }

        public void RemapRiggingData()
        {
        }

        /// <summary>
        /// malformed skeletalmesh 확인시 remapping 되지 않은 부분이 확인되어 remapping 코드 추가되었다. .
        /// Remapping 은 2가지 케이스가 있다. 
        /// 1. malformed skeletalmesh 할 때. 
        /// 2. 캐릭터 에디팅 씬을 open 했을 때. 
        /// </summary>
        /// <param name="sourceRiggingData"></param>
        /// <remarks>
        /// 1. allBonesPoseName을 통해 본들의 indexing을 잡는다.
        /// 2. allBonesPose 들을 다시 assign 한다. 
        /// </remarks>
        public int[] Remapping(RiggingData sourceRiggingData)
        {
            // The result maps each source bone index to an index in this rig; a bone that cannot
            // be placed maps to 0 and copies nothing. This rig's bone arrays must already be
            // built.
            int[] indexMap = new int[sourceRiggingData.AllBonesTransform.Length];
            for (int i = 0; i < sourceRiggingData.AllBonesTransform.Length; i++)
            {
                // Remapping.
                int newIndex = Array.IndexOf(AllBonesTransform, sourceRiggingData.AllBonesTransform[i]);
                // A Transform missing here is searched for by its source path under rootBone,
                // dropping the last segment on each pass, so Hips/Spine/Extra falls back to
                // Hips/Spine. The first ancestor found ends the search; if that ancestor is not in
                // AllBonesTransform, the index stays -1.
                if (newIndex == -1)
                {
                    if (i < sourceRiggingData.AllTransformNames.allBonesPoseName.Length)
                    {
                        PathData name = sourceRiggingData.AllTransformNames.allBonesPoseName[i].Clone();
                        for (int j = 0; j < sourceRiggingData.AllTransformNames.allBonesPoseName[i].pathNames.Length; j++)
                        {
                            if (name.pathNames.Length == 0)
                                break;

                            Transform newBoneTransform = rootBone.FindRelativeTransform(name);
                            if (newBoneTransform != null)
                            {
                                newIndex = Array.IndexOf(AllBonesTransform, newBoneTransform);
                                break;
                            }
                            name.GoParent();
                        }
                    }

                    if (newIndex == -1)
                    {
                        indexMap[i] = 0;
                        continue;
                    }

                }

                // Copy old values.
                if (sourceRiggingData.RiggingExtraDataCollection != null)
                {
                    // Extra data is copied only when the source collection has exactly one entry
                    // per bone in the source tree.
                    if (sourceRiggingData.RiggingExtraDataCollection.Length == sourceRiggingData.boneTree.RiggingBones.Count)
                    {
                        this.RiggingExtraDataCollection[newIndex] = sourceRiggingData.RiggingExtraDataCollection[i];
                    }
                }
                indexMap[i] = newIndex;
                // Several source bones can land on the same index, and the last one processed
                // overwrites the earlier poses.
                AllBonesPoseTRS[newIndex] = sourceRiggingData.AllBonesPoseTRS[i];
                AllBonesPoseLocalTRS[newIndex] = sourceRiggingData.AllBonesPoseLocalTRS[i];
            }
            return indexMap;
        }

        public RiggingDataBackup GetBackupRiggingData()
        {
            // Captures a snapshot in a new ScriptableObject with shallow array copies; reading
            // AllBonesPoseLocalTRS may regenerate the local poses before they are saved.
            RiggingDataBackup backupData = ScriptableObject.CreateInstance<RiggingDataBackup>();
            backupData.modelTransform = this.modelTransform;
            backupData.rootBone = this.rootBone;
            backupData.skinnedMeshRendererRootBone = this.SkinnedMeshRendererRootBone;

            backupData.riggingBoneList = new List<RiggingBoneBackup>();
            this.boneTree.Backup(ref backupData.rootRiggingBone, ref backupData.riggingBoneList);

            backupData.AllBonesPoseTRS = this.AllBonesPoseTRS?.Clone() as UMXTRS[];
            backupData.AllBonesPoseLocalTRS = this.AllBonesPoseLocalTRS?.Clone() as UMXTRS[];
            backupData.allBonesTransform = this.allBonesTransform?.Clone() as Transform[];
            backupData.RiggingDataCollection = this.riggingExtraDataCollection?.Clone() as RiggingExtraDataCollection[];
            backupData.AllTransformNames = this.AllTransformNames.Clone();
            backupData.bindBonesPose = this.bindBonesPose?.Clone() as Matrix4x4[];
            backupData.bindBonesName = this.bindBonesName?.Clone() as PathData[];
            return backupData;
        }

        public void RestoreRiggingData(RiggingDataBackup backupData)
        {
            this.modelTransform = backupData.modelTransform;
            this.rootBone = backupData.rootBone;
            this.skinnedMeshRendererRootBone = backupData.skinnedMeshRendererRootBone;

            this.boneTree.Restore(backupData.rootRiggingBone, backupData.riggingBoneList);

            this.AllBonesPoseTRS = backupData.AllBonesPoseTRS?.Clone() as UMXTRS[];
            this.allBonesPoseLocalTRS = backupData.AllBonesPoseLocalTRS?.Clone() as UMXTRS[];
            this.allBonesTransform = backupData.allBonesTransform?.Clone() as Transform[];
            this.riggingExtraDataCollection = backupData.RiggingDataCollection?.Clone() as RiggingExtraDataCollection[];

            this.AllTransformNames.Copy(backupData.AllTransformNames);

            this.bindBonesPose = backupData.bindBonesPose?.Clone() as Matrix4x4[];
            this.bindBonesName = backupData.bindBonesName?.Clone() as PathData[];
            
            // Unlike Copy, this raises the event without checking whether the roots changed.
            RiggingRootBoneChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler RiggingBoneBuildUpdate;
        public BoneBuildData boneBuildData
        {
            get
            {
                // Lazy creation means the property never returns null, even for data deserialized
                // without build data.
                if (_boneBuildData == null)
                {
                    _boneBuildData = new BoneBuildData();
                }
                return _boneBuildData;
            }
        }

        [System.Serializable]
        public class BoneBuildData
        {
            public Vector3[] guidePoint = new Vector3[0];
            public Vector3[] midPoint = new Vector3[0];
            public int[] midInfo5 = null;
            public int[] guideLine = null;
            public string[] boneName = null;
            public int[] symmetryInfo = null;
			public Transform rootBone;
			
        }

        public void UpdateBoneBuildData(Vector3[] points, Vector3[] midpoint, int[] lines, string[] boneNames, int[] midinfo, int[] symmetry, Vector3 pivot, Transform rootbone)
        {
            // Guide points are offset by pivot into new storage, while every other array is stored
            // by reference, so later changes made by the caller show through.
            boneBuildData.guidePoint = new Vector3[points.Length];

            for (int i = 0; i < boneBuildData.guidePoint.Length; i++)
            {
                boneBuildData.guidePoint[i] = points[i] + pivot;
            }

            boneBuildData.guideLine = lines;
            boneBuildData.midInfo5 = midinfo;
            boneBuildData.symmetryInfo = symmetry;
            boneBuildData.boneName = boneNames;
            boneBuildData.midPoint = midpoint;
			boneBuildData.rootBone = rootbone;

			RiggingBoneBuildUpdate?.Invoke(this, EventArgs.Empty);
        }

        public void ResetBoneBuildData()
        {
            // midPoint and rootBone are left as they are; listeners are still notified.
            boneBuildData.guidePoint = new Vector3[0]; 
            boneBuildData.midInfo5 = null;
            boneBuildData.symmetryInfo = null;
            boneBuildData.guideLine = null;
            boneBuildData.boneName = null;
            
            RiggingBoneBuildUpdate?.Invoke(this, EventArgs.Empty);
        }

        public void UpdateBonePoint(int index, Vector3 pos)
        {
            if(index >= 100)
            {
                boneBuildData.midPoint[index - 101] = pos;
            }
            else
            {
                boneBuildData.guidePoint[index] = pos;
            }
        }

		public Vector3 GetBoneBuildPoint(int index)
		{
			// Shares UpdateBonePoint's split between guidePoint and midPoint, and negative indices
			// are also sent to midPoint.
			if (index < 0 || index >= 100)
			{
				return boneBuildData.midPoint[index - 101];
			}
			return boneBuildData.guidePoint[index];
		}

        public void ClearRiggingData()
        {
            // Removes every RiggingRootBoneChanged subscriber and empties the bones, names and
            // tree; RiggingBoneBuildUpdate subscribers stay attached and are notified through
            // ResetBoneBuildData.
            this.RiggingRootBoneChanged = null;
            this.riggingExtraDataCollection = null;
            this.allBonesTransform = null;
            this.AllBonesPoseTRS = null;
            this.allBonesPoseLocalTRS = null;
            this.boneTree.Clear();
            this.AllTransformNames.Clear();
            if (boneBuildData != null)
            {
                ResetBoneBuildData();
            }
        }

        public void OnDuplicate(Transform inModelTransform)
        {
            // Bones are resolved by path from the rootBone already held, which is not looked up
            // again here.
            modelTransform = inModelTransform;
            InitTransformsFromBoneNames();
            BoneTree.BuildBoneTree(RootBone);
            // A size mismatch is logged as an error and then repaired by resizing, which replaces
            // all extra data with empty entries.
            if (this.riggingExtraDataCollection is null || this.riggingExtraDataCollection.Length != this.AllTransformNames.allBonesPoseName?.Length)
            {
                Debug.LogError("RiggingData.OnDuplicate.RiggingExtraDataCollection. Error");
                UpdateExtraData();
            }

        }

        internal void LoadRiggingData(Transform inModelTransform)
        {
            modelTransform = inModelTransform;
            InitTransformsFromBoneNames();
            BoneTree.BuildBoneTree(RootBone);
            UpdateExtraData();
        }

        internal void InitTransformsFromBoneNames(Transform inModelTransform)
        {
            modelTransform = inModelTransform;
            InitTransformsFromBoneNames();
            BoneTree.BuildBoneTree(RootBone);
            UpdateExtraData();
        }

        internal void InitRootBoneName(Transform inModelTransform)
        {
            modelTransform = inModelTransform;
            // Must run before InitTransformsFromBoneNames, which resolves bone paths from
            // rootBone; an empty skinned-root name makes the skinned root the root bone.
            rootBone = modelTransform.FindRelativeTransform(AllTransformNames.rootBoneName);

            if(this.AllTransformNames.skinnedMeshRendererRootBoneName.IsEmpty())
            {
                skinnedMeshRendererRootBone = rootBone;
            }
            else
            {
                skinnedMeshRendererRootBone = modelTransform.FindRelativeTransform(AllTransformNames.skinnedMeshRendererRootBoneName);
            }
        }


        internal void InitTransformsFromBoneNames()
        {
            Debug.Assert(modelTransform != null);
            // The bone array is rebuilt from scratch, so every entry is looked up again from its
            // path. A path that no longer resolves leaves null in its slot, and with no names the
            // array stays null.
            allBonesTransform = null;
            if (AllTransformNames.allBonesPoseName != null)
            {
                if (this.allBonesTransform == null || AllTransformNames.allBonesPoseName.Length != this.allBonesTransform.Length)
                {
                    this.allBonesTransform = new Transform[AllTransformNames.allBonesPoseName.Length];
                }
            }

            // Comparing against a null nullable length is false, so this loop is skipped when
            // there are no names.
            for (int i = 0; i < AllTransformNames.allBonesPoseName?.Length; i++)
            {
                if (this.allBonesTransform[i] == null)
                {
                    this.allBonesTransform[i] = rootBone.FindRelativeTransform(AllTransformNames.allBonesPoseName[i]);
                }
            }

            // Local poses are recomputed only when they are missing or their count differs from
            // the name count; bones that did not resolve keep default values.
            if (this.allBonesPoseLocalTRS == null || AllTransformNames.allBonesPoseName?.Length != this.AllBonesPoseLocalTRSLength)
            {
                AllocAllBonesPoseLocalTRS();
                for (int i = 0; i < AllTransformNames.allBonesPoseName?.Length; i++)
                {
                    if (this.allBonesTransform[i] != null)
                    {
                        this.allBonesPoseLocalTRS[i].GetTransformLocalData(this.allBonesTransform[i]);
                    }
                }
            }
        }

        internal void ReindexBindBones(EdMesh edMesh)
        {
            // Converts vertex weight indices from bindBonesName order into allBonesTransform order
            // by resolving each name under rootBone; unresolved names map to -1 with a warning.
            // bindBonesName is cleared afterwards, so a second call does nothing until names are
            // set again.
            Debug.Assert(rootBone != null);
            if (AllTransformNames.allBonesPoseName != null && this.bindBonesName != null)
            {
                Dictionary<int, int> indexMap = new Dictionary<int, int>();
                for (int i = 0; i < this.bindBonesName.Length; i++)
                {
                    int index = Array.IndexOf(this.AllBonesTransform, rootBone.FindRelativeTransform(this.bindBonesName[i]));
                    indexMap.Add(i, index);
                    if (index == -1)
                    {
                        Debug.LogWarning(string.Format("{0} bone not found.", this.bindBonesName[i]));
                    }
                }
                edMesh.VertexPool.RemapWeightIndex(indexMap);
                this.bindBonesName = null;
            }
        }
    }
}

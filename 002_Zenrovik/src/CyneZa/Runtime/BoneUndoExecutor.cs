/*
 * Static helpers that read and restructure bone Transform hierarchies. They collect a subtree or a
 * parent chain, then create, reparent, rename and destroy objects. Every scene change goes through
 * a GameObjectDelegate callback (RecordObject, SetTransformParent, CreateObject, DestroyObject)
 * rather than touching the hierarchy directly, and most calls pass an action label. The replace,
 * copy and destroy-subtree operations start from GetAllTransform, whose parent-before-child order
 * lets them create or look up a parent before its children. DeleteBone and RemoveBone share one
 * private routine that lifts children into the deleted bone's place.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
	public class BoneUndoExecutor
	{
		public static void RenameGameObject(GameObject renameObject, string boneName)
		{
			// Recording happens before the assignment, so the recorded state still holds the old
			// name.
			GameObjectDelegate.RecordObject.Invoke(renameObject, "Rename GameObject");
			renameObject.name = boneName;
		}

		public static List<Transform> GetAllTransform(Transform targetTransform)
		{

			// Breadth-first walk: the list starts with targetTransform and places every parent
			// before any of its children, an order ReplaceBoneTree and CopyBoneTree rely on.
			var rollList = new List<Transform>();
			var queue = new Queue<Transform>();
			queue.Enqueue(targetTransform);

			while (queue.Count > 0)
			{
				var boneStack = queue.Dequeue();
				rollList.Add(boneStack);
				if (boneStack.childCount > 0)
				{
					for (int i = 0; i < boneStack.childCount; i++)
					{
						queue.Enqueue(boneStack.GetChild(i));
					}
				}
			}
			return rollList;
		}

		public static List<Transform> GetAllParents(Transform targetTransform)
		{
			var rollList = new List<Transform>();
			var transform = targetTransform.transform;

			// The list starts with targetTransform itself, then its ancestors up to the scene
			// root, and holds at most 1000 entries.
			for (int i = 0; i < 1000 && transform != null; transform = transform.parent, i++)
			{
				rollList.Add(transform);
			}
			return rollList;
		}

		public static void MoveBone(Transform inTransform, Transform inParentTransform, bool worldPositionStay)
		{
			GameObjectDelegate.SetTransformParent.Invoke(inTransform, inParentTransform, worldPositionStay, "Move Bone");
		}

		public static void DestroyAllChildBoneWitoutCyneZa(Transform inDeleteTransform, Transform dontDeleteTransform)
		{
			var copyAllTransform = GetAllTransform(inDeleteTransform);
			// Reversed breadth-first order destroys the deepest bones first. Only the single
			// dontDeleteTransform is compared, so its own descendants in the list are destroyed
			// before it is moved under inDeleteTransform's parent with its world pose kept.
			copyAllTransform.Reverse();
			foreach (var aTransform in copyAllTransform)
			{
				if (aTransform != dontDeleteTransform)
				{
					GameObjectDelegate.DestroyObject.Invoke(aTransform.gameObject);
				}
				else
				{
					GameObjectDelegate.SetTransformParent.Invoke(aTransform, inDeleteTransform.parent, true, "Destory Bones");
				}
			}
		}

		public static Transform ReplaceBoneTree(Transform inSourceRootTransform, Transform inSourceTargetTransform, Transform inReplaceTransform)
		{
			Transform trSkeletonBoneRoot = inReplaceTransform;
			List<Transform> listCopyBoneWithRoot;
			var parent = inReplaceTransform.parent;

			// GetAllParents includes the root itself and its ancestors. The target subtree is
			// therefore copied only when the target is an ancestor of the root. Otherwise the root
			// subtree is copied, and a target inside it is swapped for inReplaceTransform.
			if (inSourceRootTransform != inSourceTargetTransform)
			{
				var parents = GetAllParents(inSourceRootTransform);
				if (parents.Contains(inSourceTargetTransform))
				{
					listCopyBoneWithRoot = GetAllTransform(inSourceTargetTransform);
				}
				else
				{
					listCopyBoneWithRoot = GetAllTransform(inSourceRootTransform);
				}
			}
			else
			{
				listCopyBoneWithRoot = GetAllTransform(inSourceRootTransform);
			}
			var dictBoneSrcDest = new Dictionary<Transform, Transform>();

			var vtOldPosition = Vector3.zero;
			var vtOldScale = Vector3.zero;
			var qtOldRotation = Quaternion.identity;

			// The first source bone is posed temporarily onto the destination frame: the
			// replacement's parent, or the replacement itself if it has no parent. Its children
			// follow it, so the world poses read for the copies below already sit at the
			// destination. The original pose is restored after the loop.
			if (listCopyBoneWithRoot.Count > 0)
			{
				vtOldPosition = listCopyBoneWithRoot[0].position;
				qtOldRotation = listCopyBoneWithRoot[0].rotation;
				vtOldScale = listCopyBoneWithRoot[0].localScale;

				if (parent != null)
				{
					listCopyBoneWithRoot[0].position = parent.position;
					listCopyBoneWithRoot[0].rotation = parent.rotation;
					listCopyBoneWithRoot[0].localScale = parent.localScale;
				}
				else
				{
					listCopyBoneWithRoot[0].position = inReplaceTransform.position;
					listCopyBoneWithRoot[0].rotation = inReplaceTransform.rotation;
					listCopyBoneWithRoot[0].localScale = inReplaceTransform.localScale;
				}

			}

			for (int i = 0; i < listCopyBoneWithRoot.Count; i++)
			{
				var aBone = listCopyBoneWithRoot[i];
				// Breadth-first order means a bone's parent is already mapped in dictBoneSrcDest
				// by the time the bone is reached. The first bone hangs under the replacement's
				// old parent.
				var boneParent = i > 0 && aBone.parent != null ? dictBoneSrcDest[aBone.parent] : null;


				if (i == 0)
				{
					boneParent = parent;
				}

				if (aBone != inSourceTargetTransform)
				{
					var aCopyBone = CreateObject(boneParent, aBone.name, aBone.position, aBone.rotation, aBone.localScale, true);
					dictBoneSrcDest.Add(aBone, aCopyBone);
					if (aBone == inSourceRootTransform)
					{
						trSkeletonBoneRoot = aCopyBone;
					}
				}
				else
				{
					// The target bone is not copied: inReplaceTransform takes its slot, and
					// mapping the target to it makes the target's children get copied under the
					// replacement.
					GameObjectDelegate.SetTransformParent.Invoke(inReplaceTransform, boneParent, true, "Replace Bone");
					dictBoneSrcDest.Add(inSourceTargetTransform, inReplaceTransform);
					if (aBone == inSourceRootTransform)
					{
						trSkeletonBoneRoot = inReplaceTransform;
					}
				}
			}

			if (listCopyBoneWithRoot.Count > 0)
			{
				listCopyBoneWithRoot[0].position = vtOldPosition;
				listCopyBoneWithRoot[0].rotation = qtOldRotation;
				listCopyBoneWithRoot[0].localScale = vtOldScale;
			}
			// Returns the copy of inSourceRootTransform, or inReplaceTransform when the root is
			// the target or was not in the copied list.
			return trSkeletonBoneRoot;
		}

		public static void CopyBoneTree(Transform inRootBoneTransform, Transform inDestTransform)
		{
			var listCopyBoneWithRoot = GetAllTransform(inRootBoneTransform);

			foreach (var aBone in listCopyBoneWithRoot)
			{
				var path = PathData.GetRelativePath(inRootBoneTransform, aBone);
				Transform tr_bone = PathData.FindRelativeTransform(inDestTransform, path, out Transform trLastTransform, out int end);
				if (tr_bone == null)
				{
					// Breadth-first order ensures a missing bone's parent was created on an
					// earlier pass. A bone is created only when FindRelativeTransform's end index
					// plus one equals the path length; otherwise a message is logged and the bone
					// is skipped.
					if (path.pathNames.Length == (end + 1))
					{
						// Using the local pose with worldPositionStay false keeps the bone's
						// offsets from its parent rather than its world placement.
						CreateObject(trLastTransform, aBone.name, aBone.localPosition, aBone.localRotation, aBone.localScale, false);
					}
					else
					{
						Debug.Log("Copy Bone Failed");
					}
				}
			}
		}

		public static void DeleteBone(Transform inDeleteTransform)
		{
			DeleteObject(inDeleteTransform, false);
		}

		public static void RemoveBone(Transform inRemoveTransform)
		{
			DeleteObject(inRemoveTransform, true);
		}

		public static Transform CreateObject(Transform inParentTransform, string inBoneName, Vector3 position, Quaternion rotation, Vector3 scale, bool worldPositionStay)
		{
			// The pose is set while the object has no parent, so its world and local values match.
			// With worldPositionStay false, the same values then act as local values under
			// inParentTransform.
			var newGameObject = new GameObject(inBoneName);
			newGameObject.transform.position = position;
			newGameObject.transform.rotation = rotation;
			newGameObject.transform.localScale = scale;

			return (GameObjectDelegate.CreateObject.Invoke(newGameObject, inParentTransform, worldPositionStay, "Add Bone") as GameObject).transform;
		}

		static void DeleteObject(Transform bone, bool moveBonePosition)
		{
			var parent = bone.parent;
			// A bone with no parent is left in place, not destroyed.
			if (parent != null)
			{
				var index = bone.GetSiblingIndex();
				var childCount = bone.childCount;
				List<Transform> snapshotBonesChildList = new List<Transform>();
				List<int> snapshotBonesIndex = new List<int>();

				var deletedBonePos = bone.transform.position;
				if (childCount > 0)
				{
					for (int i = 0; i < childCount; i++)
					{
						snapshotBonesChildList.Add(bone.GetChild(i));
						snapshotBonesIndex.Add(bone.GetChild(i).GetSiblingIndex());
					}

					for (int i = 0; i < childCount; i++)
					{
						GameObjectDelegate.SetTransformParent.Invoke(snapshotBonesChildList[i], parent, moveBonePosition, "Delete Object");
						// Each child is reinserted at the deleted bone's sibling index plus its
						// own index. For example, with the bone at index 2 and children a and b, a
						// lands at 2 and b at 3, pushing the bone after them. moveBonePosition
						// true keeps the children's world pose (RemoveBone); false keeps their
						// local values (DeleteBone).
						snapshotBonesChildList[i].SetSiblingIndex(index + snapshotBonesIndex[i]);
					}
				}

				GameObjectDelegate.DestroyObject.Invoke(bone.gameObject);
			}
		}

		public static void DeleteAllChildObject(Transform parent)
		{
			if (parent != null)
			{
				var childCount = parent.childCount;
				for (int i = 0; i < childCount; i++)
				{
					// Index 0 is read on every pass, and the number of passes is fixed by the
					// childCount read before the loop.
					var temp = parent.GetChild(0);
					if (temp != null)
					{
						GameObjectDelegate.DestroyObject.Invoke(temp.gameObject);
					}
				}
			}
		}
	}
}

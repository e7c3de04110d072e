/*
 * Describes where one transform sits relative to another as an array of names, and resolves such a
 * description back to a transform. GetRelativePath takes the root-first ancestor chains of both
 * transforms and finds their deepest shared entry. It emits ".." steps to climb from the source,
 * then child names to descend to the target, or an absolute path starting with "/" when the two
 * share no ancestor. FindRelativeTransform walks those steps from a starting transform, or passes
 * an absolute path to GameObject.Find, and reports where a failed walk stopped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    /// <summary>
    /// 각 EditableMesh, MeshInstance, MeshEntity 간의 참조 path 계산을 위한 class. 현재는 sel asset<->sel material로 참조에 사용되고 있으나 사용 빈도는 높지 않음.
    /// sel assetbuildmeshlod->sel asset, sel material -> mesh instance로 용도 변경하여 mesh lod copy, item copy 등에 사용
    /// </summary>
    [Serializable]
    public struct PathData
    {
        /// <summary>
        /// relative path, absolute path는 명시적으로 / 시작
        /// relative path 참조는 /을 . path로 변경
        /// </summary>
        [SerializeField]
        public String[] pathNames;

        /// <summary>
        /// The copy gets its own array, so later element changes in one copy do not reach the
        /// other; a null array stays null.
        /// </summary>
        public PathData Clone()
        {
            return new PathData
            {
                pathNames = (string[]) pathNames?.Clone()
            };
        }

        public PathData Reset()
        {
            pathNames = new String[0];
            return this;
        }

        /// <summary>
        /// Dropping the last name moves the path one level up; an empty path is left as it is.
        /// </summary>
        public void GoParent()
        {
            if (pathNames?.Length > 0)
                Array.Resize(ref pathNames, pathNames.Length - 1);
        }

        public bool IsEmpty()
        {
            return pathNames == null || pathNames.Length == 0;
        }

        /// <summary>
        /// For {"..", "Body"} this gives "Body"; for an absolute path holding only "/" it gives
        /// "/".
        /// </summary>
        public String TransformName
        {
            get
            {
                if (pathNames == null || pathNames.Length == 0)
                    return String.Empty;
                return pathNames[pathNames.Length - 1];
            }
        }

        public override bool Equals(object obj)
        {
            return obj is PathData other && this == other;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 17;
                if (pathNames != null)
                {
                    foreach (var p in pathNames)
                        hash = hash * 31 + (p == null ? 0 : StringComparer.CurrentCulture.GetHashCode(p));
                }

                return hash;
            }
        }

        /// <summary>
        /// Only the presence of ".." matters, so an empty path and an absolute path both count as
        /// child paths.
        /// </summary>
        public bool IsChild()
        {
            foreach (var p in pathNames ?? new String[0])
            {
                if (String.Compare(p, "..") == 0)
                    return false;
            }

            return true;
        }

        public override String ToString()
        {
            String path = String.Empty;
            if (pathNames == null || pathNames.Length == 0)
                return String.Empty;

            // Every name is followed by a slash: {"..", "A"} becomes "../A/" and {"/", "A"}
            // becomes "//A/".
            foreach (var p in pathNames)
            {
                path += p;
                path += "/";
            }

            return path;
        }

        public static bool operator ==(PathData lhs, PathData rhs)
        {
            if (lhs.pathNames == null || lhs.pathNames.Length == 0)
            {
                if (rhs.pathNames == null || rhs.pathNames.Length == 0)
                    return true;
                return false;
            }

            // A non-empty left side against a null or shorter right side is unequal here, before
            // any element is read.
            if (lhs.pathNames?.Length != rhs.pathNames?.Length)
                return false;

            for (var i = 0; i < lhs.pathNames.Length; i++)
            {
                if (String.Compare(lhs.pathNames[i], rhs.pathNames[i]) != 0)
                    return false;
            }

            return true;
        }

        public static bool operator !=(PathData lhs, PathData rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Returns the chain root-first, ending with the transform itself: for example [Root, A, B]
        /// for B under A under Root. A null transform gives an empty list.
        /// </summary>
        public static List<Transform> GetFullParentObject(Transform transform)
        {
            var fullParents = new List<Transform>();
            if (transform == null)
                return fullParents;

            fullParents.Add(transform);

            while (transform.parent != null)
            {
                transform = transform.parent;

                if (transform != null)
                    fullParents.Insert(0, transform);
            }

            return fullParents;
        }

        // fromTransform에 대하여 toTransform의 상대경로 계산하여 PathData return
        public static PathData GetRelativePath(Transform fromTransform, Transform toTransform)
        {
            var fullParentA = GetFullParentObject(fromTransform);
            var fullParentB = GetFullParentObject(toTransform);
            var sharedParentIndex = -1;

            // The last matching index is the deepest common ancestor, because chains from one tree
            // agree up to the point where they split.
            for (var i = 0; i < fullParentA.Count && i < fullParentB.Count; i++)
            {
                if (fullParentA[i] == fullParentB[i])
                    sharedParentIndex = i;
            }

            var pathNameList = new List<String>();
            // Here the source is an ancestor of the target or the target itself, so only
            // descending names are emitted and the same transform gives an empty path. A null
            // source has an empty chain and fails the Count check, so it ends in the absolute
            // branch.
            if (fullParentA.Count - 1 == sharedParentIndex && fullParentA.Count > 0)
            {
                // A 가 B의 부모
                for (var i = sharedParentIndex + 1; i < fullParentB.Count; i++)
                {
                    pathNameList.Add(fullParentB[i].name);
                }
            }
            else if (sharedParentIndex != -1)
            {
                // Tracing Root/A/B to Root/C: the chains [Root, A, B] and [Root, C] share index 0,
                // so two ".." are added for B and A, then "C", giving {"..", "..", "C"}.
                for (var i = fullParentA.Count - 1; i > sharedParentIndex; i--)
                {
                    pathNameList.Add("..");
                }

                for (var i = sharedParentIndex + 1; i < fullParentB.Count; i++)
                {
                    pathNameList.Add(fullParentB[i].name);
                }
            }
            else
            {
                pathNameList.Add("/");
                for (var i = 0; i < fullParentB.Count; i++)
                {
                    pathNameList.Add(fullParentB[i].name);
                }
            }

            return new PathData {pathNames = pathNameList.ToArray()};
        }

        public static int GetSharedParentPath(Transform transformA, Transform transformB, bool SameDepth)
        {
            var fullParentA = GetFullParentObject(transformA);
            var fullParentB = GetFullParentObject(transformB);
            var sharedParentIndex = -1;

            // With SameDepth set, transforms at different depths return -1 without any search for
            // a shared ancestor.
            if (fullParentA.Count != fullParentB.Count && SameDepth == true)
                return -1;

            for (var i = 0; i < fullParentA.Count && i < fullParentB.Count; i++)
            {
                if (fullParentA[i] == fullParentB[i])
                    sharedParentIndex = i;
            }

            return sharedParentIndex;
        }

        public static Transform FindRelativeTransform(Transform fromTransform, PathData toPathData)
        {
            return FindRelativeTransform(fromTransform, toPathData, out _, out _);
        }

        public static Transform FindRelativeTransform(Transform fromTransform, PathData toPathData,
            out Transform lastSearchedTransform, out int searchFailedIndexOf)
        {
            var foundTransform = fromTransform;
            var pathNames = toPathData.pathNames;
            // An empty path resolves to the starting transform itself, even when that is null.
            if (pathNames == null || pathNames.Length == 0)
            {
                searchFailedIndexOf = -1;
                lastSearchedTransform = null;
                return foundTransform;
            }

            if (fromTransform == null && String.Compare(pathNames[0], "/") != 0)
            {
                searchFailedIndexOf = 0;
                lastSearchedTransform = null;
                return null;
            }

            // Absolute paths ignore fromTransform and are rebuilt as "/A/B" for GameObject.Find,
            // which returns only active objects; the out values report no failure position either
            // way.
            if (String.Compare(pathNames[0], "/") == 0)
            {
                var absolutePath = "/";
                for (var i = 1; i < pathNames.Length; i++)
                {
                    absolutePath += pathNames[i];
                    if (i < pathNames.Length - 1)
                        absolutePath += "/";
                }

                var go = GameObject.Find(absolutePath);
                searchFailedIndexOf = -1;
                lastSearchedTransform = null;
                if (go == null)
                    return null;
                return go.transform;
            }

            for (var i = 0; i < pathNames.Length; i++)
            {
                if (String.Compare(pathNames[i], "..") == 0)
                {
                    // Climbing past a root fails, reporting the index of the ".." and the
                    // transform reached so far.
                    if (foundTransform.parent == null)
                    {
                        searchFailedIndexOf = i;
                        lastSearchedTransform = foundTransform;
                        return null;
                    }

                    foundTransform = foundTransform.parent;
                }
                else
                {
                    // Transform.Find reads slashes as path separators, so a stored name containing
                    // "/" would be searched as a deeper path.
                    var childTransform = foundTransform.Find(pathNames[i]);
                    if (childTransform == null)
                    {
                        searchFailedIndexOf = i;
                        lastSearchedTransform = foundTransform;
                        return null;
                    }

                    foundTransform = childTransform;
                }
            }

            searchFailedIndexOf = -1;
            lastSearchedTransform = null;
            return foundTransform;
        }
    }
}

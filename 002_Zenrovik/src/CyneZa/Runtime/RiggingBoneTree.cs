/*
 * Keeps a Unity Transform hierarchy as a flat list of bones that refer to each other by list
 * index, built depth-first from a root Transform. Selection lives in each bone's IsSelected flag.
 * The tree caches the selected bones and keeps that cache in step through each bone's
 * PropertyChanged event, raising SelectionChanged. Backup copies every bone into RiggingBoneBackup
 * objects in list order, and Restore rebuilds the list in that same order so parent and child
 * indices stay valid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public class RiggingBoneTree
    {
        [Serializable]
        public class RiggingBone : System.ComponentModel.INotifyPropertyChanged
        {
            [SerializeField]
            private bool isSelected;

            public Matrix4x4 matrix;
            public Transform transform;
            /// <summary>
            /// Index into the tree's bone list; -1 marks the top bone.
            /// </summary>
            public int parentIndex = -1;
            public List<int> childrenIndex = new List<int>();
            /// <summary>
            /// Distance from the top bone, which has depth 0.
            /// </summary>
            public int depth = -1;

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            public RiggingBone(Transform inTransform)
            {
                transform = inTransform;
            }

            public RiggingBone GetParent(List<RiggingBone> riggingBones)
            {
                if (parentIndex == -1)
                {
                    return null;
                }
                return riggingBones[parentIndex];
            }
            public RiggingBone GetChildren(List<RiggingBone> riggingBones, int childIndex)
            {
                if (childrenIndex.Count > childIndex)
                {
                    return riggingBones[childrenIndex[childIndex]];
                }
                return null;
            }
            public string name
            {
                get
                {
                    return transform.name;
                }
            }
            public Vector3 pos
            {
                get
                {
                    if (transform != null)
                    {
                        return transform.position;
                    }
                    return Vector3.zero;
                }
                set
                {
                    if (transform != null)
                    {
                        transform.position = value;
                    }
                }
            }
            public Quaternion rotation
            {
                get
                {
                    if (transform != null)
                    {
                        return transform.rotation;
                    }
                    return Quaternion.identity;
                }
                set
                {
                    if (transform != null)
                    {
                        transform.rotation = value;
                    }
                }
            }
            public bool IsSelected
            {
                get
                {
                    return isSelected;
                }
                set
                {
                    // PropertyChanged is raised only when the value really changes, and the tree
                    // uses it to update its selection cache.
                    if (isSelected != value)
                    {
                        isSelected = value;
                        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(IsSelected)));
                    }
                }
            }
            /// <summary>
            /// True only for a direct child of the top bone; the top bone itself returns false, so
            /// in Top → Hips → Spine only Hips is root.
            /// </summary>
            public bool IsRoot(List<RiggingBone> riggingBones)
            {
                if (parentIndex == -1)
                {
                    return false;
                }
                else if (!riggingBones[parentIndex].IsTop)
                {
                    return false;
                }
                return true;
            }
            public bool IsTop
            {
                get
                {
                    if (parentIndex == -1)
                    {
                        return true;
                    }
                    return false;
                }
            }
            public Vector3 GetStart(List<RiggingBone> riggingBones)
            {
                // The start is the parent's position, or this bone's own position for the top
                // bone.
                return GetParent(riggingBones)?.GetEnd(riggingBones) ?? pos;
            }
            public Vector3 GetEnd(List<RiggingBone> riggingBones)
            {
                return pos;
            }
            public float GetSize(List<RiggingBone> riggingBones, float defaultSize)
            {
                // A non-top bone measures the distance to its parent; under 0.01 it takes the
                // parent's size instead, climbing until a longer link or the top is reached. The
                // top bone returns defaultSize when it has no children, else the distance to its
                // farthest child, so children 0.3 and 0.5 away give 0.5.
                if (GetParent(riggingBones) != null)
                {
                    float size = (pos - GetParent(riggingBones).pos).magnitude;
                    if (size < 0.01f)
                    {
                        size = GetParent(riggingBones).GetSize(riggingBones, defaultSize);
                    }
                    return size;
                }
                else
                {
                    if (childrenIndex.Count == 0)
                    {
                        return defaultSize;
                    }
                    float max = 0.0f;
                    for (int i = 0; i < childrenIndex.Count; i++)
                    {
                        max = Mathf.Max(max, (GetChildren(riggingBones, i).pos - pos).magnitude);
                    }
                    return max;
                }

            }

            public PathData GetPathData(List<RiggingBone> riggingBones)
            {
                // Collects names from this bone up to, but not including, the top bone, in
                // top-down order: in Top → Hips → Spine, Spine gives [Hips, Spine] and Top gives
                // an empty array. The walk stops after at most 10000 steps.
                List<string> pathRoute = new List<string>();
                RiggingBone currentNode = this;
                for(int i = 0; i < 10000; ++i)
                {
                    if(currentNode == null || currentNode.parentIndex == -1)
                    {
                        break;
                    }
                    pathRoute.Insert(0, currentNode.transform.name);
                    currentNode = riggingBones[currentNode.parentIndex];

                }


                return new PathData
                {
                    pathNames = pathRoute.ToArray()
                };
            }
        }
        public List<RiggingBone> RiggingBones { get { return riggingBones; } }
        [SerializeField]
        private List<RiggingBone> riggingBones = new List<RiggingBone>();
        [SerializeField]
        private RiggingBone rootRiggingBone;
        public RiggingBone RootRiggingBone { get { return rootRiggingBone; } }

        /// <summary>
        /// Cache of selected bones; null means the next read rebuilds it from the IsSelected flags.
        /// </summary>
        [SerializeField]
        private RiggingBone[] selectedBones;

        public void Clear()
        {
            riggingBones.Clear();
            rootRiggingBone = null;
            selectedBones = null;
        }

        public event EventHandler TreeChanged;
        public event EventHandler SelectionChanged;

        //루트 본이 있는지 검사한다.
        public bool IsValidate()
        {
            if (rootRiggingBone == null)
            {
                return false;
            }
            foreach (var riggingBone in riggingBones)
            {
                // Unity also reports destroyed Transforms as null here.
                if (riggingBone == null || riggingBone.transform == null)
                {
                    return false;
                }
            }
            return true;
        }
        public RiggingBone[] SelectedBones
        {
            get
            {
                if (selectedBones == null)
                {
                    var temp = new List<RiggingBone>();
                    foreach (var bone in RiggingBones)
                    {
                        if (bone.IsSelected)
                        {
                            temp.Add(bone);
                        }
                    }
                    selectedBones = temp.ToArray();
                }

                return selectedBones;
            }
            set
            {
                // Each bone's handler is detached while its flag changes, so the tree's handler
                // does not rewrite selectedBones during the loop, and is then attached again;
                // SelectionChanged is raised once at the end.
                if (SelectedBones != null)
                {
                    foreach (var selectedBone in SelectedBones)
                    {
                        Debug.Assert(selectedBone != null);
                        if (selectedBone != null)
                        {
                            selectedBone.PropertyChanged -= RiggingBone_PropertyChanged;
                            selectedBone.IsSelected = false;
                            selectedBone.PropertyChanged += RiggingBone_PropertyChanged;
                        }
                    }
                }

                // A null value clears the selection.
                selectedBones = value ?? new RiggingBone[0];
                foreach (var selectedBone in selectedBones)
                {
                    selectedBone.PropertyChanged -= RiggingBone_PropertyChanged;
                    selectedBone.IsSelected = true;
                    selectedBone.PropertyChanged += RiggingBone_PropertyChanged;
                }
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private static void Backup(List<RiggingBone> riggingBones, RiggingBone riggingBone, RiggingBoneBackup riggingBoneBackup)
        {
            riggingBoneBackup.isSelected = riggingBone.IsSelected;
            riggingBoneBackup.matrix = riggingBone.matrix;
            riggingBoneBackup.transform = riggingBone.transform;
            riggingBoneBackup.parentIndex = riggingBone.parentIndex;
            // Children are copied into a new list, so later edits to the tree do not change the
            // backup.
            riggingBoneBackup.childrenIndices = new List<int>();
            riggingBoneBackup.depth = riggingBone.depth;
            for (int i = 0; i < riggingBone.childrenIndex.Count; i++)
            {
                riggingBoneBackup.childrenIndices.Add(riggingBone.childrenIndex[i]);
            }
        }

        public void Backup(ref RiggingBoneBackup rootRiggingBoneBackup, ref List<RiggingBoneBackup> riggingBoneBackupList)
        {
            // The first pass creates one backup per bone so that the root's backup is known, and
            // the second pass fills them in; rootRiggingBoneBackup is left unchanged when no bone
            // is the root.
            riggingBoneBackupList.Clear();
            for (int i = 0; i < riggingBones.Count; i++)
            {
                RiggingBoneBackup riggingBoneBackup = new RiggingBoneBackup();
                if (riggingBones[i] == rootRiggingBone)
                {
                    rootRiggingBoneBackup = riggingBoneBackup;
                }
                riggingBoneBackupList.Add(riggingBoneBackup);
            }
            for (int i = 0; i < riggingBones.Count; i++)
            {
                Backup(riggingBones, riggingBones[i], riggingBoneBackupList[i]);
            }
        }

        private static void Restore(RiggingBone riggingBone, RiggingBoneBackup riggingBoneBackup)
        {
            riggingBone.IsSelected = riggingBoneBackup.isSelected;
            riggingBone.matrix = riggingBoneBackup.matrix;
            riggingBone.transform = riggingBoneBackup.transform;
            // parentIndex ends up equal to the backup's value, -1 included.
            riggingBone.parentIndex = -1;
            if (riggingBoneBackup.parentIndex != -1)
            {
                riggingBone.parentIndex = riggingBoneBackup.parentIndex;
            }
            riggingBone.childrenIndex.Clear();
            riggingBone.depth = riggingBoneBackup.depth;
            for (int i = 0; i < riggingBoneBackup.childrenIndices.Count; i++)
            {
                riggingBone.childrenIndex.Add(riggingBoneBackup.childrenIndices[i]);
            }
        }

        public void Restore(RiggingBoneBackup rootRiggingBoneBackup, List<RiggingBoneBackup> riggingBoneBackupList)
        {
            // Bones are recreated in backup order so stored indices point at the same positions;
            // the root is matched by reference, so rootRiggingBoneBackup must be one of the list's
            // objects, as Backup provides.
            riggingBones.Clear();
            for (int i = 0; i < riggingBoneBackupList.Count; i++)
            {
                RiggingBone newRiggingBone = new RiggingBone(riggingBoneBackupList[i].transform);
                riggingBones.Add(newRiggingBone);
                if (rootRiggingBoneBackup == riggingBoneBackupList[i])
                {
                    rootRiggingBone = newRiggingBone;
                }
            }
            for (int i = 0; i < riggingBones.Count; i++)
            {
                Restore(riggingBones[i], riggingBoneBackupList[i]);
                riggingBones[i].PropertyChanged += RiggingBone_PropertyChanged;
            }
            // Dropping the cache makes SelectedBones rebuild from the restored IsSelected flags.
            selectedBones = null;
            TreeChanged?.Invoke(this, EventArgs.Empty);

            SelectionChanged?.Invoke(this, EventArgs.Empty);

        }

        public void BuildBoneTree(Transform rootBone)
        {
            riggingBones.Clear();
            selectedBones = null;
            // The root always lands at index 0.
            rootRiggingBone = BuildBones(rootBone, 0);
            TreeChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Copy(Transform rootBone, RiggingBoneTree sourceBoneTree)
        {
            BuildBoneTree(rootBone);
        }

        RiggingBone BuildBones(Transform searchTransform, int inDepth)
        {
            // Pre-order: a bone takes its index before its children are added, so a parent always
            // comes before its subtree. Root with children A (child A1) and B gives Root 0, A 1,
            // A1 2, B 3, and Root's childrenIndex is [1, 3]; a null Transform yields a childless
            // bone.
            RiggingBone riggingBone = new RiggingBone(searchTransform);
            // Subscribed so that later IsSelected changes update the tree's selection cache.
            riggingBone.PropertyChanged += RiggingBone_PropertyChanged;

            int myIndex = riggingBones.Count;
            riggingBones.Add(riggingBone);
            riggingBone.depth = inDepth;
            riggingBone.parentIndex = -1;

            if (searchTransform != null)
            {
                for (int i = 0; i < searchTransform.childCount; ++i)
                {
                    var childBone = BuildBones(searchTransform.GetChild(i), inDepth + 1);
                    childBone.parentIndex = myIndex;
                    riggingBone.childrenIndex.Add(riggingBones.IndexOf(childBone));
                }
            }

            return riggingBone;
        }

        public RiggingBone SearchBone(Transform searchTransform)
        {
            // Returns the first match, or null.
            return riggingBones.Find(a => a.transform == searchTransform);
        }

        public RiggingBone SearchBone(string boneName)
        {
            return riggingBones.Find(a => a.transform != null &&  a.transform.name == boneName);
        }

        private void RiggingBone_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var riggingBone = sender as RiggingBone;
            // SelectedBones is read first, which rebuilds the cache from the flags if it was
            // dropped; a newly selected bone is then appended at the end, keeping selection order,
            // and a deselected one is removed.
            if (riggingBone != null && e.PropertyName == nameof(RiggingBone.IsSelected))
            {
                List<RiggingBone> selection = SelectedBones.ToList();
                if (riggingBone.IsSelected)
                {
                    if (!selection.Contains(riggingBone))
                    {
                        selection.Add(riggingBone);
                    }
                }
                else
                {
                    selection.Remove(riggingBone);
                }

                selectedBones = selection.ToArray();
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

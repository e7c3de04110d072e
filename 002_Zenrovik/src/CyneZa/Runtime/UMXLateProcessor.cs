using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public static class UMXLateProcessor
    {
        public interface ILateEdMeshModified
        {
            void OnLateEdMeshModified(EdMesh edMesh, UMXCommandModificationType modificationType);
        }

        public struct LateEdMeshBuildSlot
        {
            public readonly CyneZaEditableMesh modelerMesh;
            public readonly IUMXBuildObject buildObject;
            public readonly UMXCommandModificationType modificationType;
            public EdBuildHint buildHint;
            public EdBuildVersion? buildVersion;

            public LateEdMeshBuildSlot(CyneZaEditableMesh inModeler, IUMXBuildObject inBuildObject,
                                       UMXCommandModificationType inModificationType, EdBuildHint inBuildHint)
            {
                this.modelerMesh = inModeler;
                this.buildObject = inBuildObject;
                this.modificationType = inModificationType;
                this.buildHint = inBuildHint;
                this.buildVersion = null;
            }

            public LateEdMeshBuildSlot(CyneZaEditableMesh inModeler, IUMXBuildObject inBuildObject,
                                      UMXCommandModificationType inModificationType, EdBuildHint inBuildHint, EdBuildVersion edBuildVersion)
            {
                this.modelerMesh = inModeler;
                this.buildObject = inBuildObject;
                this.modificationType = inModificationType;
                this.buildHint = inBuildHint;
                this.buildVersion = edBuildVersion;
            }

            public void AddModifier(EdBuildHint buildHint)
            {
                this.buildHint |= buildHint;
            }
        }

        public struct LateEdMeshModifiedSlot
        {
            public readonly EdMesh edMesh;
            public readonly UMXCommandModificationType modificationType;
            public readonly ILateEdMeshModified onLateEdMeshModified;

            public LateEdMeshModifiedSlot(EdMesh inEdMesh, UMXCommandModificationType inModificationType, ILateEdMeshModified inOnLateEdMeshModified)
            {
                this.edMesh = inEdMesh;
                this.modificationType = inModificationType;
                this.onLateEdMeshModified = inOnLateEdMeshModified;
            }
        }

        private static readonly Dictionary<CyneZaEditableMesh, LateEdMeshBuildSlot> lateEdMeshBuildSlots = new Dictionary<CyneZaEditableMesh, LateEdMeshBuildSlot>();
        private static readonly Dictionary<ILateEdMeshModified, LateEdMeshModifiedSlot> lateEdMeshModifiedSlots = new Dictionary<ILateEdMeshModified, LateEdMeshModifiedSlot>();
        private static readonly List<UnityEngine.Object> lateDestoryObjectQueue = new List<UnityEngine.Object>();

        public static void ExecuteAllLateProcesses()
        {
            ExecuteLateDestroyObjects();
            ExecuteLateEdMeshBuild();
            ExecuteLateEdMeshModified();
        }

        private static void ExecuteLateDestroyObjects()
        {
            if (lateDestoryObjectQueue.Count > 0)
            {
                foreach (var destThing in lateDestoryObjectQueue)
                    UnityEngine.MonoBehaviour.DestroyImmediate(destThing, true);
                lateDestoryObjectQueue.Clear();
            }
        }

        private static void ExecuteLateEdMeshBuild()
        {
            if (lateEdMeshBuildSlots.Count > 0)
            {
                foreach (KeyValuePair<CyneZaEditableMesh, LateEdMeshBuildSlot> kvp in lateEdMeshBuildSlots)
                {
                    var modelerMesh = kvp.Key;
                    var buildingSlot = kvp.Value;
                    if (modelerMesh != null && buildingSlot.buildObject != null)
                    {
                        if (buildingSlot.buildVersion.HasValue)   //Has Face edit can be undone Versions
                        {
                            var forceApplyBuildHint = EdBuildHint.None;

                            //Check CanBe undone
                            modelerMesh.GetEdMesh().BuildVersion.BuildCheck(buildingSlot.buildVersion.Value, ref forceApplyBuildHint);
                            buildingSlot.buildObject.SetDirty(buildingSlot.modificationType, forceApplyBuildHint);
                        }
                        else
                            buildingSlot.buildObject.SetDirty(buildingSlot.modificationType, buildingSlot.buildHint);
                        modelerMesh.Build();
                        modelerMesh.GetEdMesh().BuildBVH();
                    }
                }
                lateEdMeshBuildSlots.Clear();
            }
        }


        private static void ExecuteLateEdMeshModified()
        {
            if (lateEdMeshModifiedSlots.Count > 0)
            {
                foreach (KeyValuePair<ILateEdMeshModified, LateEdMeshModifiedSlot> kvp in lateEdMeshModifiedSlots)
                {
                    var callSlot = kvp.Value;
                    if (callSlot.onLateEdMeshModified != null)
                        callSlot.onLateEdMeshModified.OnLateEdMeshModified(callSlot.edMesh, callSlot.modificationType);
                }
                lateEdMeshModifiedSlots.Clear();
            }
        }

        public static void EnqueueObjectToDestoryQueue(UnityEngine.Object obj)
        {
            lateDestoryObjectQueue.Add(obj);
        }

        public static void EnqueueLateEdMeshBuilding(CyneZaEditableMesh modelerMesh, IUMXBuildObject inBuildObject, UMXCommandModificationType inModificationType = UMXCommandModificationType.EdMesh, EdBuildHint inBuildHint = EdBuildHint.None)
        {
            if (lateEdMeshBuildSlots.ContainsKey(modelerMesh)) //need merge
            {
                var slot = lateEdMeshBuildSlots[modelerMesh];
                slot.AddModifier(inBuildHint);
                lateEdMeshBuildSlots[modelerMesh] = slot;
            }
            else
            {
                lateEdMeshBuildSlots.Add(modelerMesh, new LateEdMeshBuildSlot(modelerMesh, inBuildObject, inModificationType, inBuildHint));
            }
        }

        public static void EnqueueLateEdMeshBuilding(CyneZaEditableMesh modelerMesh, IUMXBuildObject inBuildObject, UMXCommandModificationType inModificationType, EdBuildHint inBuildHint, EdBuildVersion edBuildVersion)
        {
            if (lateEdMeshBuildSlots.ContainsKey(modelerMesh)) //need merge
            {
                var slot = lateEdMeshBuildSlots[modelerMesh];
                slot.AddModifier(inBuildHint);
                lateEdMeshBuildSlots[modelerMesh] = slot;
            }
            else
            {
                lateEdMeshBuildSlots.Add(modelerMesh, new LateEdMeshBuildSlot(modelerMesh, inBuildObject, inModificationType, inBuildHint, edBuildVersion));
            }
        }

        public static void EnqueueLateEdMeshModified(EdMesh edMesh, UMXCommandModificationType modificationType, ILateEdMeshModified onEdMeshModified)
        {
            if (lateEdMeshModifiedSlots.TryGetValue(onEdMeshModified, out var slot))
            {
                lateEdMeshModifiedSlots[onEdMeshModified] = new LateEdMeshModifiedSlot(edMesh, modificationType | slot.modificationType, onEdMeshModified);
            }
            else
            {
                lateEdMeshModifiedSlots.Add(onEdMeshModified, new LateEdMeshModifiedSlot(edMesh, modificationType, onEdMeshModified));
            }
        }

#if UNITY_EDITOR
        public static void Update()
        {
            ExecuteAllLateProcesses();
        }
#endif //UNITY_EDITOR
    }
}

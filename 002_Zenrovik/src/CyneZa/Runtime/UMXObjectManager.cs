#if UNITY_EDITOR
using Zenrovik.CyneZa.Runtime;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System;

namespace Zenrovik.CyneZa.Runtime
{
    public class UMXObjectManager : MonoBehaviour
    {
        private static UMXObjectManager mananger;

        [SerializeField]
        List<CyneZaObjectManageData> cyneZaObjectsManageData = new List<CyneZaObjectManageData>();

        [System.Serializable]
        internal class CyneZaObjectManageData
        {
            [SerializeField]
            internal CyneZaEditableMesh editableMesh;

            [SerializeField]
            internal Scene scene;

            [SerializeField]
            internal bool removeObject;

            [SerializeField]
            internal List<UnityEngine.Object> assetDataList = new List<UnityEngine.Object>();

            public CyneZaObjectManageData(CyneZaEditableMesh editableMesh)
            {
                this.editableMesh = editableMesh;
                scene = this.editableMesh.gameObject.scene;
                removeObject = false;
            }
        }

        internal List<CyneZaObjectManageData> GetScenesObject(Scene scene)
        {
            return cyneZaObjectsManageData.FindAll(a => a.scene == scene);
        }

        internal void ClearUnloadScenesObject()
        {
            cyneZaObjectsManageData.RemoveAll(a => a.scene.IsValid() == false);
        }

        internal void ClearScenesObject(Scene scene)
        {
            cyneZaObjectsManageData.RemoveAll(a => a.scene == scene);
        }

        internal void AddManageData(CyneZaObjectManageData manageData)
        {
            cyneZaObjectsManageData.Add(manageData);
        }

        internal CyneZaObjectManageData GetCyneZaObjectManageData(CyneZaEditableMesh editableMesh)
        {
            return cyneZaObjectsManageData.Find(a => a.editableMesh == editableMesh);
        }

        internal CyneZaObjectManageData GetCyneZaObjectManageData(SourceMesh sourceMesh)
        {
            return cyneZaObjectsManageData.Find(a => a.editableMesh != null && a.editableMesh.SourceMesh == sourceMesh);
        }

        public static UMXObjectManager GetObjectMananger()
        {
            if (mananger == null)
            {
                GameObject managerObj = GameObject.Find("CyneZaManager") ?? new GameObject("CyneZaManager");
                managerObj.hideFlags = HideFlags.HideAndDontSave;

                if (!managerObj.TryGetComponent(out mananger))
                {
                    mananger = managerObj.AddComponent<UMXObjectManager>();
                }
            }

            return mananger;
        }

        
    }
}
#endif

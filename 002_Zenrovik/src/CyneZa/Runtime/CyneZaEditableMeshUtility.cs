namespace Zenrovik.CyneZa.Runtime
{
    using UnityEngine;

    /// <summary>
    /// Static class.
    /// 편집가능한 메시 계열 class를 다루기 위한 편의 기능 제공.
    /// </summary>
    public static class CyneZaEditableMeshUtility
    {
        /// <summary>
        /// 월드(worldTM)을 기록하는 매트릭스를 가져옵니다.
        /// </summary>
        /// <returns>World TM.</returns>
        public static Matrix4x4 GetCurrentWorldTM()
        {
            if (CyneZaEditableMeshEvents.ActiveCurrent != null)
            {
                return CyneZaEditableMeshEvents.ActiveCurrent.transform.localToWorldMatrix;
            }
            else
            {
                return Matrix4x4.identity;
            }
        }

        /// <summary>
        /// Gets the current local TM.
        /// </summary>
        /// <returns>The current local TM.</returns>
        public static Matrix4x4 GetCurrentLocalTM()
        {
            if (CyneZaEditableMeshEvents.ActiveCurrent != null)
            {
                return CyneZaEditableMeshEvents.ActiveCurrent.transform.worldToLocalMatrix;
            }
            else
            {
                return Matrix4x4.identity;
            }
        }

        /// <summary>
        /// Create a new CyneZaEditableMesh object.
        /// Object is created on parent transform.
        /// </summary>
        public static CyneZaEditableMesh Create(Transform parentTransform)
        {
            var name = UMXNameUtility.GenerateNewName(parentTransform , "CyneZa Object");
            return Create(parentTransform, name);
        }

        /// <summary> Create a new CyneZaEditableMesh object with a given name </summary>
        public static CyneZaEditableMesh Create(Transform parentTransform, string modelerName)
        {
            GameObject obj = new GameObject(modelerName);
            CyneZaEditableMesh modelerMesh = obj.AddComponent<CyneZaEditableMesh>();
            obj.transform.parent = parentTransform;
            obj.transform.position = Vector3.zero;
            obj.transform.rotation = Quaternion.identity;
            obj.transform.localScale = Vector3.one;
            modelerMesh.hideFlags = HideFlags.DontSaveInBuild;
            if (modelerMesh.IsEnabled)
            {
                modelerMesh.Materials.Add(EditorMaterials.DefaultMaterial);
                modelerMesh.Materials.CurrentIndex = 0;
            }
            return modelerMesh;
        }

        /// <summary>   Creates a mesh collider. </summary>
        /// <param name="gameObject">   The game object. </param>
        /// <returns>   A MeshCollider. </returns>
        public static MeshCollider CreateMeshCollider(GameObject gameObject)
        {
            return gameObject.GetComponent<CyneZaEditableMesh>().CreateMeshCollider();
        }

        /// <summary>   Updates the mesh collider. </summary>
        /// <param name="gameObject">   The game object. </param>
        public static void UpdateMeshCollider(GameObject gameObject)
        {
            gameObject.GetComponent<CyneZaEditableMesh>().UpdateMeshCollider();
        }
    }
}

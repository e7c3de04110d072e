/*
 * Snapshots a set of editable meshes and the active hotspot layout onto a hidden scene component
 * so they can be put back later. Create makes the hidden GameObject and component. Backup records
 * the set, its non-null source meshes and the layout. Restore merges the recorded meshes into a
 * caller's set and hands back the layout. Dispose destroys both the component and its GameObject.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Guid = System.Guid;
using UMLogger = Zenrovik.UModeler.Loggings.UMLogger;


/// <summary>
/// Editable mesh cahce managements for restore operations
/// Puting a serialize data type copy CyneZaEditableMesh object
/// 
/// </summary>
namespace Zenrovik.CyneZa.Runtime
{
    [AddComponentMenu("")]
    class CyneZaEditableMeshCache : MonoBehaviour
    {
        // for serialize data
        public List<SourceMesh>         sourceMeshes = new List<SourceMesh>();
        public CyneZaEditableMesh[]  items;
        public CyneZaHotspot        lastHotspotLayout;

        /// <summary>
        /// objs must not be null, because Enumerable.ToArray throws on null. Null entries stay in
        /// items but are skipped when the source meshes are collected.
        /// </summary>
        public void Backup(HashSet<CyneZaEditableMesh> objs, CyneZaHotspot hotspotLayout) 
        {
            items = objs.ToArray();
            sourceMeshes.Clear();
            foreach (var item in items)
            {
                SourceMesh sourceMesh = item?.SourceMesh;
                if (sourceMesh != null)
                {
                    sourceMeshes.Add(sourceMesh);
                }
            }
            lastHotspotLayout = hotspotLayout; 
        }

        public void Restore(HashSet<CyneZaEditableMesh> objs, ref CyneZaHotspot activeLayout) 
        {
            // Entries are added, not replaced: the caller's set keeps its current members and
            // HashSet drops duplicates. The layout below is written back even when objs or items
            // is null.
            if( objs != null && items!= null)
            {
                for(var i = 0; i < items.Length; i++)
                {
                    CyneZaEditableMesh mesh = items[i];
                    objs.Add(mesh);
                }
            }
            activeLayout = lastHotspotLayout; 
        }

        public static CyneZaEditableMeshCache Create()
        {
            var go = new GameObject($"{nameof(CyneZaEditableMeshCache)}_{Guid.NewGuid()}");
            go.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
            UMLogger.Debug($"{nameof(CyneZaEditableMeshCache)} Create {go.name} ", "Cache");
            return go.AddComponent<CyneZaEditableMeshCache>();
        }

        public void Dispose()
        {
            var go = gameObject;
            UMLogger.Debug($"{nameof(CyneZaEditableMeshCache)} Destroy {go.name} ", "Cache");
            DestroyImmediate(this);
            DestroyImmediate(go);          
        }
    }
}

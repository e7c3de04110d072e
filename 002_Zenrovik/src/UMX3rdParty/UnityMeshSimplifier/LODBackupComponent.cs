/*
 * A component kept out of the Add Component menu that stores a serialized renderer array behind a
 * read/write property.
 */
using UnityEngine;

namespace UMX3rdParty.UnityMeshSimplifier
{
    [AddComponentMenu("")]
    internal class LODBackupComponent : MonoBehaviour
    {
        [SerializeField]
        private Renderer[] originalRenderers;

        public Renderer[] OriginalRenderers { get => originalRenderers; set => originalRenderers = value; }
    }
}

/* Stand-in for Unity's MeshFilter: the component that hands a renderer its mesh. */
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        /// <summary>
        /// As in Unity, reading mesh gives the object its own copy of a shared mesh first.
        /// </summary>
        public Mesh mesh
        {
            get
            {
                if (sharedMesh != null && !ownsMesh)
                {
                    sharedMesh = Instantiate(sharedMesh);
                    ownsMesh = true;
                }
                return sharedMesh;
            }
            set
            {
                sharedMesh = value;
                ownsMesh = true;
            }
        }

        private bool ownsMesh;
    }
}

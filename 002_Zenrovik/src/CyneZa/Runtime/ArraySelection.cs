/*
 * Element selection whose mesh is whatever the given picking mesh returns from GetEdMesh.
 */
using System;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public class ArraySelection : EdElemSelection
    {
        LinearArrayPickingMesh pickingMesh;

        public ArraySelection(LinearArrayPickingMesh inPickingMesh):base()
        {
            pickingMesh = inPickingMesh;
        }

        public override EdMesh GetEdMesh()
        {
            return pickingMesh.GetEdMesh();
        }
    }
}

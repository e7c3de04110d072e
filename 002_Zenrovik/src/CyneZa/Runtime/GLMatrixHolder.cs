/*
 * Scopes GL drawing to the active editable mesh's local space, or world space without one: the
 * constructor pushes the matrix and sets modelview from Camera.current, and Dispose pops it.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class GLMatrixHolder : System.IDisposable
    {
        public GLMatrixHolder()
        {
            GL.PushMatrix();

            if (CyneZaEditableMeshEvents.ActiveCurrent?.transform != null)
            {
                GL.modelview = Camera.current.cameraToWorldMatrix.inverse * CyneZaEditableMeshEvents.ActiveCurrent.transform.localToWorldMatrix;
            }
            else
            {
                GL.modelview = Camera.current.cameraToWorldMatrix.inverse;
            }
        }

        public void Dispose()
        {
            GL.PopMatrix();
        }
    }
}

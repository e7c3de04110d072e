/*
 * Holds the handle and output buffers of a native OpenSubdiv subdivision for one EdMesh. Destroy
 * frees the native subdivision only when a handle is set and the vertex size is positive, then
 * resets every field. The finalizer also calls Destroy, so an earlier explicit call turns the
 * later native delete into a no-op.
 */
namespace Zenrovik.CyneZa.Runtime
{
  using System.Runtime.InteropServices;
  using UMX3rdParty.OpenSubdiv;
  using UnityEngine;

  public class SubdivideModifierCache
  {
    public int openSubdivVerticesSize;
    public int openSubdivUVsSize;

    /// <summary>
    /// A value of -1 means no native subdivision is held.
    /// </summary>
    public int openSubdivID = -1;
    public EdMesh edMesh = null;

    public Vector3[] openSubdivVertices = null;
    public Vector2[] openSubdivUVs = null;

    ~SubdivideModifierCache () => Destroy ();
    public void Destroy()
    {
      try
      {
        if (openSubdivID != -1 && openSubdivVerticesSize > 0)
        {
          UMX3rdParty.OpenSubdiv.OpenSubdiv.DeleteSubdivision(openSubdivID);
        }

        openSubdivID = -1;
        openSubdivVerticesSize = 0;
        openSubdivUVsSize = 0;
        edMesh = null;
        openSubdivVertices = null;
        openSubdivUVs = null;
      }
      catch (System.Exception e)
      {
        Debug.LogException(e);
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
          Debug.LogError("SubdivideModifier is not supported on linux.");
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
          Debug.LogError("SubdivideModifier is not supported on mac.");
        }
      }
    }
  }
}

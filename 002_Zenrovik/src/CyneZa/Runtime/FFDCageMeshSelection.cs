/*
 * Element selection whose mesh is fetched from the wrapped cage mesh on every call instead of
 * being stored.
 */
namespace Zenrovik.CyneZa.Runtime
{
  using System;
  using UnityEngine;

  [Serializable]
  public class FFDCageMeshSelection: EdElemSelection
  {
    private FFDCageMesh cageMesh;

    public FFDCageMeshSelection (FFDCageMesh inCageMesh)
    {
      this.cageMesh = inCageMesh;
    }

    public override EdMesh GetEdMesh()
    {
      return this.cageMesh.GetEdMesh();
    }
  }
}

/*
 * Moves brushed vertices by a stored offset scaled by each vertex's strength. Translation must set
 * the offset, calling InitailizeShelfStageClear with ModifyElement, before the brush is processed.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime {
  public class MoveBrushCommand : BrushCommand {
    public MoveBrushCommand() { }

    public MoveBrushCommand(AnimationCurve fallOff) : base(null, null, fallOff) {

    }

    public void Translation(Vector3 translate) {
      this.translate = translate;
      GetShelf().InitailizeShelfStageClear(EdMeshShelf.ShelfStage.ModifyElement);
    }

    private Vector3 translate;

    protected override bool ProcessBrush(EdMesh edMesh, int[] newVertices, float[] newStrengths) {
      for (var i = 0; i < newVertices.Length; i++) {
        var vertex = newVertices[i];
        EdVertexHelper vh = new EdVertexHelper(edMesh, vertex);
        // With translate (0, 1, 0) and strength 0.5, the vertex rises by 0.5.
        vh.Pos += translate * newStrengths[i];
      }
      return false;
    }
  }
}

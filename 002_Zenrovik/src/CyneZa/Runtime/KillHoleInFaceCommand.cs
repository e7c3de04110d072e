/*
 * An undoable command that deletes one hole from a face by killing every loop around the hole,
 * taking the hole out of the face's chain of holes and killing it. Verify requires the hole to be
 * alive, and BackupData saves the face's holes beforehand. OnUndo does nothing itself; after undo,
 * each restored loop is marked for a full cache rebuild.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime {
  public class KillHoleInFaceCommand : UMXModelerCommandBase
  {
    [field: SerializeField]
    public int FaceHoleID
    {
      get;
      set;
    }

    private static readonly EdBuildHint hint = EdBuildHint.All;
    public override EdBuildHint BuildHint => hint;

    public KillHoleInFaceCommand() { }
    public KillHoleInFaceCommand(int inFaceHoleID)
    {
      FaceHoleID = inFaceHoleID;
    }

    protected override void OnExecute(UMXCommandContext commandContext)
    {
      int holeID = FaceHoleID;
      int faceID = GetEdMesh().FaceHolePool.GetFaceID(holeID);

      // The loops are removed before the hole because the iterator reaches them through the hole.
      foreach (int loopID in new FaceHoleLoopIter(GetEdMesh(), holeID))
      {
        EdMeshUtility.KillLoop(GetEdMesh(), loopID);
      }

      // The hole leaves its face's chain of holes, or the face would still reach it.
      var hole = new EdFaceHoleHelper(GetEdMesh(), holeID);
      if (hole.GetPrevHoleID() != -1)
        new EdFaceHoleHelper(GetEdMesh(), hole.GetPrevHoleID()).SetNextHoleID(hole.GetNextHoleID());
      else
        GetEdMesh().FacePool.SetEntryHoleID(faceID, hole.GetNextHoleID());
      if (hole.GetNextHoleID() != -1)
        new EdFaceHoleHelper(GetEdMesh(), hole.GetNextHoleID()).SetPrevHoleID(hole.GetPrevHoleID());

      GetEdMesh().KillFaceHole(holeID);
      // The face is triangulated again without the hole.
      GetEdMesh().MeshCache.MarkHintFace(faceID, EdFaceHint.All);
    }

    protected override void OnUndo(UMXCommandContext commandContext)
    {
    }

    internal override void OnPostUndo()
    {
      base.OnPostUndo();

      int holeID = FaceHoleID;
      foreach (int loopID in new FaceHoleLoopIter(GetEdMesh(), holeID))
      {
        GetEdMesh().MeshCache.MarkHintLoop(loopID, EdLoopHint.All);
      }
    }

    public override bool Verify()
    {
      return GetEdMesh().FaceHolePool.IsAlive(FaceHoleID);
    }

    public override void BackupData()
    {
      // The face's other holes too, whose links to this one change.
      foreach (int holeID in new FaceHoleInFaceIter(GetEdMesh(), GetEdMesh().FaceHolePool.GetFaceID(FaceHoleID)))
        EdMeshBackup.SaveFaceHole(holeID, GetEdMesh());
    }
  }
}

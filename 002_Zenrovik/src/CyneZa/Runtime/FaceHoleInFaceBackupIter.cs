/*
 * Enumerates the hole IDs of one face in a partial mesh backup by following a linked chain: the
 * face's entry hole first, then each hole's next link until -1. The object is its own enumerator,
 * so GetEnumerator returns this and every loop over one instance shares a single cursor. Dispose
 * resets the cursor, so a completed foreach can be run again.
 */
using System;

namespace Zenrovik.CyneZa.Runtime {

  public class FaceHoleInFaceBackupIter : System.Collections.Generic.IEnumerable<int>, System.Collections.Generic.IEnumerator<int>
     {
    protected int currentHoleID = -1;
    protected EdMeshPartialBackup edMesh;

    protected int faceID = -1;

    public FaceHoleInFaceBackupIter(EdMeshPartialBackup inEdMesh, int inFaceID)
    {
      edMesh = inEdMesh;
      faceID = inFaceID;
      currentHoleID = -1;
    }

    /// <summary>
    /// IEnumerators Boiler plate.
    /// </summary>
    object System.Collections.IEnumerator.Current
    {
      get { return currentHoleID; }
    }

    /// <summary>
    /// IEnumerator[ID] Boiler Plate.
    /// </summary>
    public int Current
    {
      get { return currentHoleID; }
    }

    /// <summary>
    /// IEnumerators Boiler plate.
    /// </summary>
    public virtual bool MoveNext()
    {
      // -1 marks both "not started" and "finished", so a MoveNext after the end starts over from
      // the entry hole.
      if (currentHoleID == -1)
      {
        currentHoleID = edMesh.FaceGetEntryHoleID(faceID);
        return currentHoleID != -1;
      }

      currentHoleID = edMesh.FaceHoleGetNextHoleID(currentHoleID);
      return currentHoleID != -1;
    }

    /// <summary>
    /// IEnumerators Boiler plate.
    /// </summary>
    public void Reset()
    {
      currentHoleID = -1;
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return this;
    }

    public System.Collections.Generic.IEnumerator<int> GetEnumerator()
    {
      return this;
    }

    void IDisposable.Dispose()
    {
      Reset();
    }
  }
}

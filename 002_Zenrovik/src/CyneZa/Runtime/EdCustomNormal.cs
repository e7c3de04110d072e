/*
 * Pairs a face loop ID with a custom normal stored as a quaternion, serialized by Unity.
 */
using System;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime {
  /// <summary>
  /// Defines a custom normal entry for a given face indexed loop/corner
  /// Every loop of every face needs an entry,
  /// </summary>
  [Serializable]
  public struct EdCustomNormal
  {
    [SerializeField]
    public int loopID; // ID of a corner/loop

    [SerializeField] public Quaternion customNormal;

    public int linkedElementID {
      get {
        return loopID;
      }
    }

    internal void ApplyOffset(EdElemDeadOffsetBuffers offsetBuffers)
    {
      // -1 means unassigned and is kept as is. Otherwise the offset stored for that loop in
      // lBuffer is subtracted; for example, loopID 7 with lBuffer[7] equal to 2 becomes 5.
      if (loopID != -1)
      {
        loopID -= offsetBuffers.lBuffer[loopID];
      }
    }
  }

}

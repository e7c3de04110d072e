/*
 * Gives a value-type handle onto one loop of an EdMesh. It stores only the mesh reference and a
 * loop ID, and every property reads or writes that loop's data in the mesh's LoopPool by ID,
 * resolving positions, colours and UVs through VertexPool and UVPool. Neighbour queries follow
 * LoopPrevID and LoopNextID and fall back to -1 or a zero vector when the link is -1.
 * BuildRadialCycle links the loop into the circular list of loops sharing an edge.
 * UpdatePosNormalUV marks the mesh cache so that the loop and its face are refreshed later.
 */
namespace Zenrovik.CyneZa.Runtime
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using UnityEngine;

  /// <summary>
  /// EdLoop은 GetLoop()으로 얻어온 루프 데이터용 이벤트 체인 헬퍼
  /// 헬퍼는 GetLoop()을 통해서만 획득해야한다.
  /// </summary>
  public struct EdLoopHelper
  {
    /// <summary>
    /// Copies of this struct share the mesh but each holds its own loopID, so changing loopID only
    /// redirects that copy.
    /// </summary>
    public EdMesh edMesh;
    public int loopID;

    public EdMesh GetEdMesh()
    {
      return this.edMesh;
    }

    public int GetID()
    {
      return this.loopID;
    }

    public EdLoopHelper(EdMesh inEdMesh, int inLoopID)
    {
      this.edMesh = inEdMesh;
      this.loopID = inLoopID;
    }

    /// <summary>
    /// Retargets an existing helper in place, with the same result as constructing a new one.
    /// </summary>
    public void Init(EdMesh inEdMesh, int inLoopID)
    {
      this.edMesh = inEdMesh;
      this.loopID = inLoopID;
    }

    public bool IsAlive
    {
      get
      {
        return this.GetEdMesh().LoopPool.IsAlive(this.GetID());
      }
    }

    public EdLoop GetLoop()
    {
      return this.GetEdMesh().LoopPool.Get(this.GetID());
    }

    [System.Obsolete("멀티UV 이전 코드")]
    public Vector2 UV
    {
      get
      {
        // Single-channel path: the loop's UVID is looked up in LoopPool, then used as the index
        // into UVPool.
        return this.GetEdMesh().UVPool.GetUV(this.GetEdMesh().LoopPool.GetUVID(this.GetID()));
      }
    }

    public int VertexID
    {
      get
      {
        return this.GetEdMesh().LoopPool.GetVertexID(this.GetID());
      }

      set
      {
        this.GetEdMesh().LoopPool.SetVertexID(this.GetID(), value);
      }
    }

    [System.Obsolete("멀티UV 이전 코드")]
    public int UVID
    {
      get
      {
        return this.GetEdMesh().LoopPool.GetUVID(this.GetID());
      }

      set
      {
        this.GetEdMesh().LoopPool.SetUVID(this.GetID(), value);
      }
    }

    /// <summary>
    /// 레퍼런스 참조, 데이터를 변경할려면 GetVertex를 이용해야한다.
    /// </summary>
    public Vector3 VertexPos
    {
      // Resolved in two steps: LoopPool gives VertexID, then VertexPool gives the position for
      // that ID.
      get { return this.GetEdMesh().VertexPool.GetPos(this.VertexID); }
    }

    /// <summary>
    /// 레퍼런스 참조, 데이터를 변경할려면 GetVertex를 이용해야한다.
    /// </summary>
    public Color VertexColor
    {
      get { return this.GetEdMesh().VertexPool.GetColor(this.VertexID); }
    }

    public int EdgeID
    {
      get
      {
        return this.GetEdMesh().LoopPool.GetEdgeID(this.GetID());
      }

      set
      {
        this.GetEdMesh().LoopPool.SetEdgeID(this.GetID(), value);
      }
    }

    public int FaceID
    {
      get
      {
        return this.GetEdMesh().LoopPool.GetFaceID(this.GetID());
      }

      set
      {
        this.GetEdMesh().LoopPool.SetFaceID(this.GetID(), value);
      }
    }

    public int FaceHoleID
    {
      get
      {
        return this.GetEdMesh().LoopPool.GetFaceHoleID(this.GetID());
      }

      set
      {
        this.GetEdMesh().LoopPool.SetFaceHoleID(this.GetID(), value);
      }
    }

    /// <summary>
    /// Radial links join the loops that share one edge into a circular list, which BuildRadialCycle
    /// maintains.
    /// </summary>
    public int RadialPrevID
    {
      get
      {
        return this.GetEdMesh().LoopPool.GetRadialPrevID(this.GetID());
      }

      set
      {
        this.GetEdMesh().LoopPool.SetRadialPrevID(this.GetID(), value);
      }
    }

    public int RadialNextID
    {
      get
      {
        return this.GetEdMesh().LoopPool.GetRadialNextID(this.GetID());
      }

      set
      {
        this.GetEdMesh().LoopPool.SetRadialNextID(this.GetID(), value);
      }
    }

    /// <summary>
    /// Loop links walk the loops around one face. A value of -1 means there is no neighbour, and
    /// the Prev/Next helpers below treat it as absent.
    /// </summary>
    public int LoopPrevID
    {
      get
      {
        return this.GetEdMesh().LoopPool.GetLoopPrevID(this.GetID());
      }

      set
      {
        this.GetEdMesh().LoopPool.SetLoopPrevID(this.GetID(), value);
      }
    }

    public int LoopNextID
    {
      get
      {
        return this.GetEdMesh().LoopPool.GetLoopNextID(this.GetID());
      }

      set
      {
        this.GetEdMesh().LoopPool.SetLoopNextID(this.GetID(), value);
      }
    }


    /// <summary>
    /// The loop's UVID for uvChannel comes from LoopPool and is then read from UVPool, so loops
    /// sharing a UVID share the coordinate.
    /// </summary>
    public Vector2 GetUV(int uvChannel)
    {
      return this.GetEdMesh().UVPool.GetUV(this.GetEdMesh().LoopPool.GetMultiUVChannelUVID(this.GetID(), uvChannel));
    }
    
    public Vector2 GetPrevUV(int uvChannel)
    {
      return this.GetEdMesh().UVPool.GetUV(this.GetEdMesh().LoopPool.GetMultiUVChannelUVID(LoopPrevID, uvChannel));
    }
    
    /// <summary>
    /// 해당 채녈의 루프의 UVID 얻기
    /// </summary>
    /// <param name="uvChannel"></param>
    /// <returns></returns>
    public int GetUVID(int uvChannel)
    {
      return this.GetEdMesh().LoopPool.GetMultiUVChannelUVID(this.GetID(), uvChannel);
    }
    
    /// <summary>
    /// 해당 채녈의 루프의 UVID 설정
    /// </summary>
    /// <param name="uvChannel"></param>
    /// <returns></returns>
    public void SetUVID(int uvID, int uvChannel)
    {
      this.GetEdMesh().LoopPool.SetMultiUVChannelUVID(this.GetID(), uvID, uvChannel);
    }
    

    /// <summary>
    /// 이전 루프의 UVID 얻기
    /// </summary>
    /// <param name="uvChannel"></param>
    /// <returns></returns>
    public int GetPrevLoopUVID(int uvChannel)
    {
      // A -1 link means there is no previous loop, so no channel lookup is made.
      if (this.LoopPrevID == -1)
      {
        return -1; ;
      }
    
      return this.GetEdMesh().LoopPool.GetMultiUVChannelUVID(this.LoopPrevID, uvChannel);
    }

    public Vector2 GetPrevLoopUV(int uvChannel)
    {
      if (this.LoopPrevID == -1)
      {
        return Vector2.zero;
      }

      return this.GetEdMesh().UVPool.GetUV(this.GetEdMesh().LoopPool.GetMultiUVChannelUVID(this.LoopPrevID, uvChannel));
    }

    /// <summary>
    /// Inserts this loop right after the edge's current loop in that edge's radial cycle, then
    /// makes it the edge's loop. Example: an edge holds loop A alone, radial-linked to itself.
    /// Inserting B sets B.prev=A, B.next=A, A.prev=B and A.next=B, and the edge's LoopID becomes B.
    /// </summary>
    public void BuildRadialCycle(int inEdgeID)
    {
      EdEdgeHelper edgeHelper = new EdEdgeHelper(this.GetEdMesh(), inEdgeID);
      EdLoopHelper loopHelper = new EdLoopHelper(this.GetEdMesh(), this.GetID());

      // The edge has no loop yet, so this loop forms a one-element cycle pointing to itself.
      if (edgeHelper.LoopID == -1)
      {
        loopHelper.RadialPrevID = loopHelper.GetID();
        loopHelper.RadialNextID = loopHelper.GetID();
        edgeHelper.LoopID = loopHelper.GetID();
      }
      else
      {
        EdLoopHelper targetloopHelper = new EdLoopHelper(this.GetEdMesh(), edgeHelper.LoopID);
        loopHelper.RadialPrevID = targetloopHelper.GetID();
        // Reads the target's old next before it is overwritten below.
        loopHelper.RadialNextID = targetloopHelper.RadialNextID;

        // The old next loop's prev must be redirected before the target's next is replaced. In the
        // other order this call would set the new loop's own prev to itself.
        this.GetEdMesh().LoopPool.SetRadialPrevID(targetloopHelper.RadialNextID, loopHelper.GetID());
        targetloopHelper.RadialNextID = loopHelper.GetID();

        edgeHelper.LoopID = loopHelper.GetID();
      }

      // The edge ID is stored after the cycle links, whichever branch ran.
      loopHelper.EdgeID = inEdgeID;
    }

    public int GetPrevLoopVertexID()
    {
      if (this.LoopPrevID == -1)
      {
        return -1; ;
      }

      return this.GetEdMesh().LoopPool.GetVertexID(this.LoopPrevID);
    }

    /// <summary>
    /// 레퍼런스 참조, 데이터를 변경할려면 GetVertex를 이용해야한다.
    /// </summary>
    public Vector3 GetPrevLoopVertexPos()
    {
      // Returns a zero vector when there is no previous loop, which looks the same as a vertex at
      // the origin.
      if (this.GetPrevLoopVertexID() != -1)
      {
        return this.GetEdMesh().VertexPool.GetPos(this.GetPrevLoopVertexID());
      }

      return Vector3.zero;
    }

    public int GetNextLoopVertexID()
    {
      if (this.LoopNextID != -1)
      {
        return this.GetEdMesh().LoopPool.GetVertexID(this.LoopNextID);
      }

      return -1;
    }

    /// <summary>
    /// 레퍼런스 참조, 데이터를 변경할려면 GetVertex를 이용해야한다.
    /// </summary>
    public Vector3 GetNextLoopVertexPos()
    {
      if (this.GetNextLoopVertexID() != -1)
      {
        return this.GetEdMesh().VertexPool.GetPos(this.GetNextLoopVertexID());
      }

      return Vector3.zero;
    }

    /// <summary>
    /// Returns the edge of the next loop, or -1 if there is none.
    /// </summary>
    public int GetNextLoopEdgeID()
    {
      if (this.LoopNextID != -1)
      {
        return this.GetEdMesh().LoopPool.GetEdgeID(this.LoopNextID);
      }

      return -1;
    }

    public int GetPrevLoopEdgeID()
    {
      if (this.LoopPrevID != -1)
      {
        return this.GetEdMesh().LoopPool.GetEdgeID(this.LoopPrevID);
      }

      return -1;
    }


    #region 멀티UV 이전 Deprecated코드
    // 리스트
    // GetPrevLoopUVID, GetPrevLoopUV

    [System.Obsolete("멀티UV 이전 코드")]
    public int GetPrevLoopUVID()
    {
      if (this.LoopPrevID == -1)
      {
        return -1; ;
      }

      return this.GetEdMesh().LoopPool.GetUVID(this.LoopPrevID);
    }

    [System.Obsolete("멀티UV 이전 코드")]
    public Vector2 GetPrevLoopUV()
    {
      if (this.LoopPrevID == -1)
      {
        return Vector2.zero;
      }

      return this.GetEdMesh().UVPool.GetUV(this.GetEdMesh().LoopPool.GetUVID(this.LoopPrevID));
    }
    
    #endregion Deprecated

    /// <summary>
    /// Works like GetPrevLoopUVID for the next loop, returning -1 when LoopNextID is -1.
    /// </summary>
    public int GetNextLoopUVID(int uvChannel)
    {
      if (this.LoopNextID == -1)
      {
        return -1;
      }

      return this.GetEdMesh().LoopPool.GetMultiUVChannelUVID(this.LoopNextID, uvChannel);
    }
    

    public Vector2 GetNextLoopUV(int uvChannel)
    {
      if (this.LoopNextID == -1)
      {
        return Vector2.zero;
      }

      return this.GetEdMesh().UVPool.GetUV(this.GetEdMesh().LoopPool.GetMultiUVChannelUVID(this.LoopNextID, uvChannel));
    }

    /// <summary>
    /// True when both loops hold the same pair of UVIDs (own and previous loop's), in either order.
    /// Example: this loop has UVID 5 and previous 7, and the target has 7 and previous 5, so the
    /// second clause matches.
    /// </summary>
    public bool IsUVSharedLoop(ref EdLoopHelper targetLoop, int uvChannel)
    {
      return ((this.GetUVID(uvChannel) == targetLoop.GetUVID(uvChannel)) && (this.GetPrevLoopUVID(uvChannel) == targetLoop.GetPrevLoopUVID(uvChannel)))
        || ((this.GetUVID(uvChannel) == targetLoop.GetPrevLoopUVID(uvChannel)) && (this.GetPrevLoopUVID(uvChannel) == targetLoop.GetUVID(uvChannel)));
    }

    /// <summary>
    /// Unit vector from this loop's vertex toward the previous loop's vertex. Without a previous
    /// loop, it points toward the origin.
    /// </summary>
    public Vector3 GetDirection()
    {
      return (this.GetPrevLoopVertexPos() - this.VertexPos).normalized;
    }

    /// <summary>
    /// Compares the direction from the previous vertex to this one with the direction from this one
    /// to the next, and a dot of 1 means they point the same way. Example: positions (0,0,0),
    /// (1,0,0) and (2,0,0) give (1,0,0) twice, dot 1, so true. A right-angle turn gives 0.
    /// </summary>
    public bool IsLoopNextStrait()
    {
      return Comparer.IsEquivalent(Vector3.Dot((this.VertexPos - this.GetPrevLoopVertexPos()).normalized, (this.GetNextLoopVertexPos() - this.VertexPos).normalized), 1.0f);
    }

    /// <summary>
    /// Runs the same straightness test in UV space for one channel.
    /// </summary>
    public bool IsLoopNextStraitUV(int uvChannel)
    {
      return Comparer.IsEquivalent(Vector2.Dot((this.GetUV(uvChannel) - this.GetPrevLoopUV(uvChannel)).normalized, (this.GetNextLoopUV(uvChannel) - this.GetUV(uvChannel)).normalized), 1.0f);
    }

    /// <summary>
    /// Only marks cache hints: every loop attribute, plus the plane and bounding box of the loop's
    /// face. Nothing is recomputed here.
    /// </summary>
    public void UpdatePosNormalUV()
    {
      this.GetEdMesh().MeshCache.MarkHintLoop(this.GetID(), EdLoopHint.All);
      this.GetEdMesh().MeshCache.MarkHintFace(this.GetEdMesh().LoopPool.GetFaceID(this.GetID()), EdFaceHint.Plane | EdFaceHint.BoundBox);
    }

    public override string ToString()
    {
      // Delegates to the EdLoop that the mesh returns for this ID.
      return this.GetEdMesh().GetLoop(this.GetID()).ToString();
    }
    
    internal bool GetUnwrappedChannel(int uvChannel)
    {
      // Asks FacePool about the loop's face, so all loops of one face give the same answer for a
      // channel.
      return GetEdMesh().FacePool.GetUnwrappedChannel(FaceID, uvChannel);
    }
  }
}

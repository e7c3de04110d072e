using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    // Face를 삭제하기 전에 face를 구성하는 Vertex/UV ID를 이용해 FaceData를 수집한다.
    // 엣지 기준으로 Vertex/UV ID를 Replace해줄 수 있도록 구성.
    public class RecreateFaceData
    {
        public int FaceID;
        public List<int> FaceVertexIDs = new List<int>();
        public List<int> FaceUVIDs = new List<int>();
        public List<List<int>> FaceHoleVertexIDs = new List<List<int>>();
        public List<List<int>> FaceHoleUVIDs = new List<List<int>>();

        // 굳이 인터페이스로하기보다는 delegate로 처리해도 무리가 없다.
        public delegate void LoopCheckerDelegate(ref EdLoopHelper loop, ref List<int> vertexIDs, ref List<int> uvIDs);
        public LoopCheckerDelegate? LoopChecker = null;

        // face를 구성하는 vertexIDs uvIDs 정보를 loop를 통해 수집
        public void CollectFaceData(EdMesh edMesh, int faceID)
        {
            FaceID = faceID;
            foreach (int loopID in new FaceLoopIter(edMesh, faceID))
            {
                // loop ID를 이용하면 vertexID와 uvID에 바로 접근할 수 있음. 단, face가 존재한 하는 상황에서만
                EdLoopHelper loop = new EdLoopHelper(edMesh, loopID);
                if (LoopChecker != null)
                {
                    LoopChecker(ref loop, ref FaceVertexIDs, ref FaceUVIDs);
                }
                FaceVertexIDs.Add(loop.VertexID);
                if (loop.UVID != -1)
                {
                    FaceUVIDs.Add(loop.UVID);
                }
            }

            foreach (int holeInFaceID in new FaceHoleInFaceIter(edMesh, faceID))
            {
                List<int> tempHoleVertexIDs = new List<int>();
                List<int> tempHoleUVIDs = new List<int>();

                foreach (int loopID in new FaceHoleLoopIter(edMesh, holeInFaceID))
                {
                    EdLoopHelper loop = new EdLoopHelper(edMesh, loopID);
                    if (LoopChecker != null)
                    {
                        LoopChecker(ref loop, ref tempHoleVertexIDs, ref tempHoleUVIDs);
                    }
                    tempHoleVertexIDs.Add(loop.VertexID);
                    if (loop.UVID != -1)
                    {
                        tempHoleUVIDs.Add(loop.UVID);
                    }
                }
                FaceHoleVertexIDs.Add(tempHoleVertexIDs);
                FaceHoleUVIDs.Add(tempHoleUVIDs);
            }
        }
    }
}

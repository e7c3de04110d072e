/*
 * Deletes one edge. An edge with a loop still borders faces, so it is removed by running
 * KillFaceCommand on each live face around it and then resetting those faces' smoothing group, and
 * undo replays those commands in reverse. An edge without a loop is unlinked from both vertices'
 * disk cycles directly, and any vertex left with no edge is deleted along with it. BackupData
 * saves the edge to EdMeshBackup.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class KillEdgeCommand : UMXModelerCommandBase
    {
        [field: SerializeField]
        public int EdgeID { get; set; }

        /// <summary>
        /// Built on the first execute and reused on later executes, so a redo replays the same
        /// command objects.
        /// </summary>
        [SerializeField]
        private List<ICommand> killFaceCmdList = new List<ICommand>();

        public override EdBuildHint BuildHint => EdBuildHint.All;

        public KillEdgeCommand()
        {
        }

        public KillEdgeCommand(int inEdgeID)
        {
            EdgeID = inEdgeID;
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            EdEdgeHelper edgeView = new EdEdgeHelper(GetEdMesh(), EdgeID);

            // 하나의 faceLoop을 가지고 있다는 것은 해당 edge는 face 에 연결되어 있다는것
            if (edgeView.LoopID != -1)
            {
                List<int> validFaceIDs = new List<int>();

                // 정책상 kill if 것을 끝어낸다.
                // kill face 자체도 kill edge를 부르기에
                // 불필요한 트리 방문을 할 수 있기에
                // 이렇게 수정
                if (killFaceCmdList.Count == 0)
                {
                    foreach (var validFaceID in new RadialFaceIter(GetEdMesh(), edgeView.GetID()))
                    {
                        if (GetEdMesh().FacePool.IsAlive(validFaceID))
                        {
                            KillFaceCommand cmd = new KillFaceCommand()
                            {
                                ModelerMesh = GetModeler(),
                                FaceID = validFaceID
                            };

                            killFaceCmdList.Add(cmd);
                            validFaceIDs.Add(validFaceID);
                        }
                    }
                }

                // Only a first execute fills validFaceIDs, so the smoothing command is appended
                // once; it goes after the kill commands and so runs after them.
                if (validFaceIDs.Count > 0)
                {
                    SetSmoothingGroupCommand smoothingChangedCommand = new SetSmoothingGroupCommand(new RenderableElemIDs(null, null, validFaceIDs), 0)
                    {
                        ModelerMesh = GetModeler(),
                    };

                    killFaceCmdList.Add(smoothingChangedCommand);
                }

                foreach (var cmd in killFaceCmdList)
                {
                    cmd.Execute(commandContext);
                }
            }
            else
            {
                // open edge
                edgeView.DeleteDiskEdge(edgeView.V0ID);
                edgeView.DeleteDiskEdge(edgeView.V1ID);

                foreach (var vID in new[] { edgeView.V0ID, edgeView.V1ID })
                {
                    // -1 means no edge is left on the vertex after the disk removal, so the vertex
                    // is killed rather than left isolated.
                    var v = GetEdMesh().VertexPool.GetEdgeID(vID);
                    if (v == -1)
                    {
                        GetEdMesh().KillVertex(vID);
                    }
                }

                GetEdMesh().KillEdge(edgeView.GetID());
                GetEdMesh().ModifyEdgeBVH();
            }
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            // Reverse order undoes the smoothing change first, then restores the faces in the
            // opposite order of their deletion.
            for (int i = killFaceCmdList.Count - 1; i >= 0; i--)
            {
                killFaceCmdList[i].Undo(commandContext);
            }
        }

        public override bool Verify()
        {
            return GetEdMesh().EdgePool.IsAlive(EdgeID);
        }

        public override void BackupData()
        {
            EdMeshBackup.SaveEdge(EdgeID, GetEdMesh());
        }
    }
}

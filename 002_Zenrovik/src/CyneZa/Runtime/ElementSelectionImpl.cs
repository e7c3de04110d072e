/*
 * Grows a selection of vertices, edges or faces to everything connected to it, flooding through
 * VertexGrowTracker, EdgeGrowTracker or FaceGrowTracker. Each pass expands every selected ID not
 * yet expanded and adds the new neighbours afterwards, and passes repeat until one finds nothing
 * new. The collection passed in is extended in place and returned as a list. Once the count of
 * neighbour visits exceeds one million, the flood stops with a logged error.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class ElementSelectionImpl
    {
        public static List<int> ExecuteIsolateVertexSelect(EdMesh edMesh, EdElemSelection elemSelection)
        {
            // The selection is copied into a new set, so the flood extends the copy and not the
            // selection object.
            HashSet<int> newIsolateSelectedVertexIDs = new HashSet<int>();
            foreach (var vertexID in elemSelection.GetSelectedVertexIDs())
            {
                newIsolateSelectedVertexIDs.Add(vertexID);
            }
            return ExecuteIsolateVertexSelect(edMesh, newIsolateSelectedVertexIDs);
        }

        public static List<int> ExecuteIsolateVertexSelect(EdMesh edMesh, ICollection<int> isolateSelectedVertexIDs)
        {
            int entryCount = 0;

            List<int> addList = new List<int>();
            // addedList holds the IDs already expanded, so each ID runs its tracker only once
            // across all passes.
            HashSet<int> addedList = new HashSet<int>();

            // Example: if the tracker of 0 yields 1, and the tracker of 1 yields 0 and 2, starting
            // from {0} pass one adds 1 and pass two adds 2. Pass three then finds nothing new and
            // the loop ends.
            do
            {
                addList.Clear();
                // New neighbours go into addList and are added only after the pass, because the
                // collection cannot change while it is being enumerated.
                foreach (var vertexID in isolateSelectedVertexIDs)
                {
                    if (!addedList.Contains(vertexID))
                    {
                        var vertexGrowTracker = new VertexGrowTracker(edMesh, vertexID);
                        foreach (var connectedID in vertexGrowTracker)
                        {
                            // This is a linear search when the collection is a List, and constant
                            // time for the HashSet built by the selection overloads.
                            if (!isolateSelectedVertexIDs.Contains(connectedID))
                            {
                                addList.Add(connectedID);
                            }
                            // entryCount counts every neighbour visit, new or not, across all
                            // passes, so the cap limits total work rather than selection size.
                            entryCount++;
                        }
                        addedList.Add(vertexID);
                    }
                }

                foreach (var vertexID in addList)
                {
                    isolateSelectedVertexIDs.Add(vertexID);
                }

                // The cap is checked once per pass, after that pass's additions have been kept.
                if (entryCount > 1000000)
                {
                    Debug.LogError("Isolate Select Error");
                    break;
                }
            }
            while (addList.Count > 0);

            return isolateSelectedVertexIDs.ToList();
        }

        public static List<int> ExecuteIsolateEdgeSelect(EdMesh edMesh, EdElemSelection elemSelection)
        {
            // The selected edge IDs are copied into a new set before flooding.
            HashSet<int> newIsolateSelectedVertexIDs = new HashSet<int>();
            foreach (var vertexID in elemSelection.GetSelectedEdgeIDs())
            {
                newIsolateSelectedVertexIDs.Add(vertexID);
            }
            return ExecuteIsolateEdgeSelect(edMesh, newIsolateSelectedVertexIDs);
        }

        public static List<int> ExecuteIsolateEdgeSelect(EdMesh edMesh, ICollection<int> isolateSelectedEdgeIDs)
        {
            // Edge flood with the same pass structure as the vertex flood, expanding through
            // EdgeGrowTracker.
            int entryCount = 0;

            List<int> addList = new List<int>();
            HashSet<int> addedList = new HashSet<int>();

            do
            {
                addList.Clear();
                foreach (var edgeID in isolateSelectedEdgeIDs)
                {
                    if (!addedList.Contains(edgeID))
                    {
                        var edgeGrowTracker = new EdgeGrowTracker(edMesh, edgeID);
                        foreach (var connectedID in edgeGrowTracker)
                        {
                            if (!isolateSelectedEdgeIDs.Contains(connectedID))
                            {
                                addList.Add(connectedID);
                            }
                            entryCount++;
                        }
                        addedList.Add(edgeID);
                    }
                }

                foreach (var edgeID in addList)
                {
                    isolateSelectedEdgeIDs.Add(edgeID);
                }

                if (entryCount++ > 1000000)
                {
                    Debug.LogError("Isolate Select Error");
                    break;
                }
            }
            while (addList.Count > 0);

            return isolateSelectedEdgeIDs.ToList();
        }

        public static List<int> ExecuteIsolateFaceSelect(EdMesh edMesh, EdElemSelection elemSelection)
        {
            // The selected face IDs are copied into a new set before flooding.
            HashSet<int> newIsolateSelectedVertexIDs = new HashSet<int>();
            foreach (var vertexID in elemSelection.GetSelectedFaceIDs())
            {
                newIsolateSelectedVertexIDs.Add(vertexID);
            }
            return ExecuteIsolateFaceSelect(edMesh, newIsolateSelectedVertexIDs);
        }

        public static List<int> ExecuteIsolateFaceSelect(EdMesh edMesh, ICollection<int> isolateSelectedFaceIDs)
        {
            // Face flood with the same passes and cap, expanding through FaceGrowTracker.
            int entryCount = 0;
            List<int> addList = new List<int>();
            HashSet<int> addedList = new HashSet<int>();

            do
            {
                addList.Clear();
                foreach (var faceID in isolateSelectedFaceIDs)
                {
                    if (!addedList.Contains(faceID))
                    {
                        var growTracker = new FaceGrowTracker(edMesh, faceID);
                        foreach (var connectedID in growTracker)
                        {
                            if (!isolateSelectedFaceIDs.Contains(connectedID))
                            {
                                addList.Add(connectedID);
                            }
                            entryCount++;
                        }
                        addedList.Add(faceID);
                    }
                }

                foreach (var faceID in addList)
                {
                    isolateSelectedFaceIDs.Add(faceID);
                }

                if (entryCount > 1000000)
                {
                    Debug.LogError("Isolate Select Error");
                    break;
                }
            }
            while (addList.Count > 0);

            return isolateSelectedFaceIDs.ToList();
        }
    }

}

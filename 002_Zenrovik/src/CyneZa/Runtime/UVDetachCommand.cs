/*
 * Detaches the UVs of whole faces so they stop sharing UV entries with faces outside the set. The
 * constructor keeps only the loops of unwrapped faces whose every loop is in the given or selected
 * set. On execution, each distinct UV used by those loops in UVChannel is checked. If a loop
 * outside the set also uses it, a child CreateUVCommand makes a copy at the same coordinate;
 * otherwise the UV is kept. One SetLoopUVIDCommand then reassigns all loops, and UV islands are
 * recomputed after both execute and undo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenrovik.UModeler.Models;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class UVDetachCommand : UVEditorCompositeCommand
    {
        [field: SerializeField]
        public int[] LoopIDs { get; set; }

        /// <summary>
        /// Taken from the selection at construction time, not at execution.
        /// </summary>
        [SerializeField]
        public int UVChannel;

        /// <summary>
        /// Serialized, so the island refresh after undo still knows which faces were touched.
        /// </summary>
        [SerializeField]
        List<int> faceUpdateBackup = new List<int>();
        private UVDetachCommand() { }

        public UVDetachCommand(CyneZaEditableMesh modelerMesh, IEnumerable<int> inLoopIDs)
        {
            ModelerMesh = modelerMesh ?? throw new ArgumentNullException(nameof(modelerMesh));
            List<int> newLoopIDs = new List<int>();
            HashSet<int> thisLoopIDs;
            HashSet<int> validatedFaceIDs = new HashSet<int>();
            if (inLoopIDs != null)
            {
                thisLoopIDs = new HashSet<int>(inLoopIDs);
            }
            else
            {
                // A null loop list means the current selection is used.
                thisLoopIDs = new HashSet<int>(GetModeler().GetSelection().GetSelectedLoopIDs());
            }

            UVChannel = ModelerMesh.GetSelection().UVChannel;
            foreach (var eachLoopID in thisLoopIDs)
            {
                var thisFaceHelper = new EdFaceHelper(GetEdMesh(), GetEdMesh().LoopPool.GetFaceID(eachLoopID));
                // A face already accepted is skipped; a rejected face is checked again for each of
                // its other loops, with the same result.
                if (!validatedFaceIDs.Contains(thisFaceHelper.GetID()) && thisFaceHelper.IsUnwrapped)
                {
                    bool bCheck = true;
                    List<int> faceFoundLoopIDs = new List<int>();
                    foreach (var eachFaceLoopID in new FaceLoopIter(GetEdMesh(), thisFaceHelper.GetID(), false))
                    {
                        if (!thisLoopIDs.Contains(eachFaceLoopID))
                        {
                            // One missing loop rejects the whole face; for example, a quad with 3
                            // of its 4 loops selected contributes nothing.
                            bCheck = false;
                            break;
                        }
                        else
                        {
                            faceFoundLoopIDs.Add(eachFaceLoopID);
                        }
                    }
                    if (bCheck)
                    {
                        //Ok this face has all loops selected
                        validatedFaceIDs.Add(thisFaceHelper.GetID());
                        newLoopIDs.AddRange(faceFoundLoopIDs);
                    }
                }
            }

            LoopIDs = newLoopIDs.ToArray();
        }

        protected override void ExecuteCommandsImpl()
        {
            //Create a new uv for each loop
            Dictionary<int, int> originalUVIDToNewUVIDDictionary = new Dictionary<int, int>();
            HashSet<int> affectedFaces = new HashSet<int>();
            foreach (var eachLoopID in LoopIDs)
            {
                var theLoopHelper = new EdLoopHelper(GetEdMesh(), eachLoopID);
                affectedFaces.Add(theLoopHelper.FaceID);
                // Each original UV is handled once, however many selected loops share it.
                if (!originalUVIDToNewUVIDDictionary.ContainsKey(theLoopHelper.GetUVID(UVChannel)))
                {
                    var uvHelper = new EdUVHelper(GetEdMesh(), theLoopHelper.GetUVID(UVChannel));
                    // By default the loop keeps its current UV.
                    int newUVID = theLoopHelper.GetUVID(UVChannel);
                    //Find all the loops used by this loop
                    uvHelper.FindAllLoopIDs(out var theUsedLoops, UVChannel);
                    // What remains are loops outside the detached set; for example, a UV shared
                    // with a loop on an unselected neighbour face leaves one here, so a copy is
                    // made.
                    theUsedLoops.ExceptWith(LoopIDs);
                    if (theUsedLoops.Count() > 0)
                    {
                        CreateUVCommand createUVCommand = new CreateUVCommand(theLoopHelper.VertexID, uvHelper.UV)
                        {
                            ModelerMesh = GetModeler()
                        };
                        ExecuteAndAddCommand(createUVCommand);
                        newUVID = createUVCommand.NewUVID;
                    }
                    // Unchanged UVs are mapped to themselves as well, so the lookup below always
                    // finds its key.
                    originalUVIDToNewUVIDDictionary.Add(theLoopHelper.GetUVID(UVChannel), newUVID);
                }
            }

            faceUpdateBackup = affectedFaces.ToList();

            // Built parallel to LoopIDs, so each index pairs a loop with its target UV.
            List<int> loopsNewUVIDs = new List<int>(LoopIDs.Length);
            foreach (var eachLoopID in LoopIDs)
            {
                var theLoopHelper = new EdLoopHelper(GetEdMesh(), eachLoopID);
                loopsNewUVIDs.Add(originalUVIDToNewUVIDDictionary[theLoopHelper.GetUVID(UVChannel)]);
            }
            ExecuteAndAddCommand(new SetLoopUVIDCommand(UVChannel, LoopIDs, loopsNewUVIDs) { ModelerMesh = GetModeler() });
            UpdateIslands();
        }

        /// <summary>
        /// Recomputes all UV islands and then flags each affected face with the UVIsland hint.
        /// </summary>
        void UpdateIslands()
        {
            GetEdMesh().MeshCache.UpdateAllUVIslandNew();
            foreach (var faceID in faceUpdateBackup)
            {
                GetEdMesh().MeshCache.MarkHintFace(faceID, EdFaceHint.UVIsland);
            }
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            // The base undo restores the old UV IDs first, so the islands are rebuilt from the
            // restored data.
            base.OnUndo(commandContext);
            UpdateIslands();
        }
    }
}

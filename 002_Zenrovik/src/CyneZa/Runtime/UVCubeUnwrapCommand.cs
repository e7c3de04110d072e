/*
 * Projects the selected faces' UVs in one channel onto planes, either each face onto its own plane
 * or all faces onto one shared plane. The constructor fixes the face list, the channel from the
 * current selection and the distinct UV IDs those faces use, so later selection changes do not
 * affect execution. Faces not unwrapped in the channel are skipped with a warning, and UpdateLoops
 * runs once after all projections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class UVCubeUnwrapCommand : UVPositionCommand
    {
        public enum ProjectionAxis
        {
            Normal, View, X,Y, Z
        }
        
        [field:SerializeField]
        public int[] SelectedFaceIDs { get; set; }
        [field:SerializeField]
        public ProjectionAxis Axis { get; set; }
        [field:SerializeField]
        public bool Individual { get; set; }
        
        private UVCubeUnwrapCommand()
        {
        }
        
        public UVCubeUnwrapCommand(CyneZaEditableMesh modelerMesh, ProjectionAxis inAxis, bool inIndividual)
        {
            this.ModelerMesh = modelerMesh ?? throw new ArgumentNullException(nameof(modelerMesh));
            this.Axis = inAxis;
            this.SelectedFaceIDs = GetModeler().GetSelection().GetSelectedFaceIDs().ToArray();
            this.Individual = inIndividual;

            UVChannel = ModelerMesh.GetSelection().UVChannel;
            var edMeshHelper = new EdMeshHelper(GetEdMesh());
            edMeshHelper.FindAllLoops(SelectedFaceIDs, out _, out List<int> loopList);
            // Distinct keeps a UV shared by several loops from being listed twice.
            UVIDs = loopList.Select(a => GetEdMesh().LoopPool.GetMultiUVChannelUVID(a, UVChannel)).Distinct().ToArray();
            
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            if(Individual)
            {
                for (var i = 0; i < SelectedFaceIDs.Length; i++)
                {
                    var face = new EdFaceHelper(GetEdMesh(), SelectedFaceIDs[i]);
                    if (!face.GetUnwrappedChannel(this.UVChannel))
                    {
                        Debug.LogWarning($"FaceID : {face.GetID()} is not unwrapped");
                        continue;
                    }
                    
                    // UpdatePlane runs before the plane is read here; the shared-plane path below
                    // reads face.Plane without it.
                    face.UpdatePlane();
                    PlaneUnwrap(SelectedFaceIDs[i], face.Plane);
                }
            }
            else
            {
                Vector3 normalSum = Vector3.zero;
                
                
                for (var i = 0; i < SelectedFaceIDs.Length; i++)
                {
                    var face = new EdFaceHelper(GetEdMesh(), SelectedFaceIDs[i]);
                    if (!face.GetUnwrappedChannel(this.UVChannel))
                    {
                        Debug.LogWarning($"FaceID : {face.GetID()} is not unwrapped");
                        continue;
                    }
                    // Example: normals (0,0,1) and (0,1,0) sum to (0,1,1), which normalizes to
                    // about (0, 0.707, 0.707).
                    normalSum += face.Plane.Normal;
                }
                
                // The shared plane passes through the origin and uses the averaged normal.
                PlaneEx plane = new PlaneEx(normalSum.normalized, 0);
                for (var i = 0; i < SelectedFaceIDs.Length; i++)
                {
                    // The faces skipped in the sum are skipped here too, so every projected face
                    // also added its normal.
                    if (!new EdFaceHelper(GetEdMesh(), SelectedFaceIDs[i]).GetUnwrappedChannel(this.UVChannel))
                        continue;
                    PlaneUnwrap(SelectedFaceIDs[i], plane);
                }
            }
            UpdateLoops();
        }
    }
}

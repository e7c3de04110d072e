/*
 * Aligns the selected UVs of one channel to the minimum, center or maximum of their shared
 * bounding box, along the X or Y axis. The selection and channel are read when the command is
 * built. The alignment target is always computed from OriginalUVs. UVs can be snapped one by one,
 * or moved as connected islands that keep their shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime {
	public class UVAlignmentCommand : UVPositionCommand {

		[field: SerializeField]
		public bool AdjacentCollapse {
			get;
			set;
		}

		[field: SerializeField]
		public UVAlignmentAxis AlignmentAxis {
			get;
			set;
		}
		[field: SerializeField]
		public UVAlignmentType AlignmentType {
			get;
			set;
		}

		private UVAlignmentCommand() { }
		public UVAlignmentCommand(CyneZaEditableMesh modelerMesh, bool inAdjacentCollapse, UVAlignmentAxis inAlignmentAxis, UVAlignmentType inAlignmentType) {
			// The selected UV IDs and channel are captured here, so later changes to the selection
			// do not affect this command.
			ModelerMesh = modelerMesh ?? throw new ArgumentNullException(nameof(modelerMesh));
			AdjacentCollapse = inAdjacentCollapse;
			AlignmentAxis = inAlignmentAxis;
			AlignmentType = inAlignmentType;
			UVIDs = GetModeler().GetSelection().GetSelectedUVIDs().ToArray();
			UVChannel = GetModeler().GetSelection().UVChannel;
		}

		protected override void OnExecute(UMXCommandContext commandContext) {
			UVAlignmentAxis _alignmentAxis;
			Vector2 baseUV = Vector2.zero;
			{
				AABB uvAABB = new AABB();
				uvAABB.Reset();
				for (int i = 0; i < OriginalUVs.Length; ++i) {
					uvAABB.Add(OriginalUVs[i]);
				}

				switch (AlignmentType) {
					case UVAlignmentType.Min:
						baseUV = uvAABB.Min;
						break;
					case UVAlignmentType.Center:
						baseUV = uvAABB.GetCenter();
						break;
					case UVAlignmentType.Max:
						baseUV = uvAABB.Max;
						break;
					default:
						break;
				}

				_alignmentAxis = AlignmentAxis;
				// Auto collapses along the shorter side: bounds 0.4 wide and 0.1 tall give Y, so
				// every V value lines up. A square box gives X.
				if (_alignmentAxis == UVAlignmentAxis.Auto) {
					Vector3 uvSize = uvAABB.GetSize();
					if (uvSize.x > uvSize.y) {

						_alignmentAxis = UVAlignmentAxis.Y;

					} else {
						_alignmentAxis = UVAlignmentAxis.X;
					}

				}
			}
			// Groups LoopIDs into islands by flood fill. Two loops are linked when they share a
			// UV, or when one shares the previous loop's UV. Each island is then moved as a whole.
			if (AdjacentCollapse) {
				HashSet<int> targetLoopIDs = new HashSet<int>(LoopIDs);
				while (targetLoopIDs.Count > 0) {
					HashSet<int> floodingLoopIDs = new HashSet<int>();
					int loopID = targetLoopIDs.First();
					floodingLoopIDs.Add(loopID);
					targetLoopIDs.Remove(loopID);

					while (targetLoopIDs.Count > 0) {
						HashSet<int> resultLoopIDs = new HashSet<int>();
						foreach (int floodingLoopID in floodingLoopIDs) {
							EdLoopHelper loopHelper = new EdLoopHelper(GetEdMesh(), floodingLoopID);
							EdUVHelper edUVHelper = new EdUVHelper(GetEdMesh(), loopHelper.GetUVID(UVChannel));
							EdUVHelper edUVPrevHelper = new EdUVHelper(GetEdMesh(), loopHelper.GetPrevLoopUVID(UVChannel));

							edUVHelper.AddAllLoopIDs(ref resultLoopIDs, UVChannel);
							edUVPrevHelper.AddAllLoopIDs(ref resultLoopIDs, UVChannel);
						}
						resultLoopIDs.IntersectWith(targetLoopIDs);

						// Stops when a pass adds no new loops; the island is then complete and the
						// outer loop starts a new one.
						if (resultLoopIDs.Count <= 0)
							break;

						floodingLoopIDs.UnionWith(resultLoopIDs);
						targetLoopIDs.ExceptWith(resultLoopIDs);
					}
					HashSet<int> targetUVIDs = new HashSet<int>();
					AABB floodingUVAABB = new AABB();
					floodingUVAABB.Reset();
					foreach (int loopId in floodingLoopIDs) {
						EdLoopHelper loopHelper = new EdLoopHelper(GetEdMesh(), loopId);
						targetUVIDs.Add(loopHelper.GetUVID(UVChannel));
						floodingUVAABB.Add(loopHelper.GetUV(UVChannel));
					}

					// Offset from the island's own box to the target. For example, base min x 0.2
					// and island min x 0.5 give -0.3, so every UV in the island moves left by 0.3.
					Vector2 diffUV = Vector2.zero;

					switch (AlignmentType) {
						case UVAlignmentType.Min:
							diffUV = baseUV - (Vector2)floodingUVAABB.Min;
							break;
						case UVAlignmentType.Center:
							diffUV = baseUV - (Vector2)floodingUVAABB.GetCenter();
							break;
						case UVAlignmentType.Max:
							diffUV = baseUV - (Vector2)floodingUVAABB.Max;
							break;
						default:
							break;
					}

					// Starts from each UV's current value, not OriginalUVs, so islands keep their
					// shape.
					foreach (int uvID in targetUVIDs) {
						EdUVHelper edUVHelper = new EdUVHelper(GetEdMesh(), uvID);
						var newUV = edUVHelper.UV;

						if (_alignmentAxis == UVAlignmentAxis.X) {
							newUV.x += diffUV.x;
						} else if (_alignmentAxis == UVAlignmentAxis.Y) {
							newUV.y += diffUV.y;
						} else {
							newUV += diffUV;
						}


						edUVHelper.UV = newUV;

					}
				}
			} else {
				// Without collapsing, each UV takes the base value on the chosen axis only. With
				// Min and X and a base of (0.2, 0.3), the UV (0.5, 0.6) becomes (0.2, 0.6).
				for (int i = 0; i < UVIDs.Length; ++i) {
					EdUVHelper edUVHelper = new EdUVHelper(GetEdMesh(), UVIDs[i]);

					var newUV = OriginalUVs[i];

					if (_alignmentAxis == UVAlignmentAxis.X) {
						newUV.x = baseUV.x;
					} else if (_alignmentAxis == UVAlignmentAxis.Y) {
						newUV.y = baseUV.y;
					} else {
						newUV = baseUV;
					}
					edUVHelper.UV = newUV;
				}
			}

			// Applies the new UV values to the affected loops after every UV has been written.
			UpdateLoops();
		}

		public enum UVAlignmentAxis {
			X,
			Y,
			Auto,
		}

		public enum UVAlignmentType {
			Min,
			Center,
			Max,
		}
	}
}

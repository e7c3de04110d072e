/*
 * Bakes part or all of the modeler's local transform into the mesh and its modifiers, then resets
 * that part to identity, leaving the object's world placement unchanged. The first run records the
 * original local position, rotation and scale plus the matrix to bake; redo reuses them. Undo
 * applies the inverse matrix and restores the saved transform.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
	public class ResetXFormCommand : UMXModelerCommandBase
	{
		[UnityEngine.SerializeField]
		private Vector3 originalPos;
		[UnityEngine.SerializeField]
		private Quaternion originalRot;
		[UnityEngine.SerializeField]
		private Vector3 originalScale;
		[UnityEngine.SerializeField]
		private Matrix4x4 resetTM;

		[field: SerializeField]
		private Type ResetType { get; set; }

		[field: SerializeField]
		public bool ScaleFlip { get; set; }

		public override EdBuildHint BuildHint
		{
			get
			{
				return EdBuildHint.MeshAll;
			}
		}

		public enum Type
		{
			All,
			Position,
			Rotate,
			Scale
		}

		public ResetXFormCommand()
		{
		}

		public ResetXFormCommand(Type inResetType)
		{
			ResetType = inResetType;
		}

		protected override void OnExecute(UMXCommandContext commandContext)
		{
			// Capture is skipped on redo, so the first run's matrix and saved transform stay in
			// use and undo still matches.
			if (!commandContext.IsRedoing)
			{
				originalPos = GetModeler().transform.localPosition;
				originalRot = GetModeler().transform.localRotation;
				originalScale = GetModeler().transform.localScale;
				if (ResetType == Type.All)
				{
					// A negative product means an odd number of mirrored axes; e.g. scale (-1, 1,
					// 1) gives -1 and sets ScaleFlip.
					ScaleFlip = ((originalScale.x * originalScale.y * originalScale.z < 0f) ? true : false);
					resetTM = GetModeler().transform.localToWorldMatrix;
					if (GetModeler().transform.parent != null)
					{
						// The parent's part is removed so only the local TRS is baked, since only
						// the local transform gets reset.
						resetTM = GetModeler().transform.parent.worldToLocalMatrix * GetModeler().transform.localToWorldMatrix;
					}
				}
				else if (ResetType == Type.Position)
				{
					// S⁻¹·R⁻¹·(T·R·S) bakes the translation, so the remaining R·S still yields the
					// old T·R·S placement.
					resetTM = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1f / originalScale.x, 1f / originalScale.y, 1f / originalScale.z)) * Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(GetModeler().transform.localRotation), Vector3.one) * Matrix4x4.TRS(GetModeler().transform.localPosition, GetModeler().transform.localRotation, GetModeler().transform.localScale);
				}
				else if (ResetType == Type.Rotate)
				{
					// S⁻¹·R·S bakes the rotation, so the remaining T·S still yields T·R·S.
					resetTM = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1f / GetModeler().transform.localScale.x, 1f / GetModeler().transform.localScale.y, 1f / GetModeler().transform.localScale.z)) * Matrix4x4.TRS(Vector3.zero, GetModeler().transform.localRotation, GetModeler().transform.localScale);
				}
				else
				{
					ScaleFlip = ((originalScale.x * originalScale.y * originalScale.z < 0f) ? true : false);
					// Only the scale is baked; the remaining T·R keeps the mesh in place.
					resetTM = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, GetModeler().transform.localScale);
				}
			}
			TransformEdMesh(resetTM);
			if (ResetType == Type.All)
			{
				GetModeler().transform.localPosition = Vector3.zero;
				GetModeler().transform.localRotation = Quaternion.identity;
				GetModeler().transform.localScale = Vector3.one;
			}
			else if (ResetType == Type.Position)
			{
				GetModeler().transform.localPosition = Vector3.zero;
			}
			else if (ResetType == Type.Rotate)
			{
				GetModeler().transform.localRotation = Quaternion.identity;
			}
			else if (ResetType == Type.Scale)
			{
				GetModeler().transform.localScale = Vector3.one;
			}
			GetModeler().GetEdMesh().BuildVersion.RefreshVersion(EdBuildHint.MeshAll);
			GetModeler().GetEdMesh().UpdateAllLoopPosNormalUVs(EdBuildHint.Positions | EdBuildHint.UVs);
		}

		private void TransformEdMesh(Matrix4x4 tm)
		{
			EdMeshUtility.TransformMatrix4X4(GetEdMesh(), tm);
			foreach (UMXModifier modifier in GetModeler().Modifiers)
			{
				modifier.TransformAllElement(tm);
			}
		}

		protected override void OnUndo(UMXCommandContext commandContext)
		{
			// Inverting the stored matrix returns vertices and modifier elements to where they
			// were before the transform is restored.
			TransformEdMesh(resetTM.inverse);
			GetModeler().transform.localPosition = originalPos;
			GetModeler().transform.localRotation = originalRot;
			GetModeler().transform.localScale = originalScale;
			GetModeler().GetEdMesh().UpdateAllLoopPosNormalUVs(EdBuildHint.Positions | EdBuildHint.UVs);
		}
	}
}

/*
 * Interactive move, rotate and scale of a scene transform, optionally mirrored onto a symmetry
 * transform across X. The first execution snapshots the starting world pose, rotations and scale;
 * later edits through Translate or TranslateDelta change the Pos, Rot and Scale offsets and
 * reapply them on top of that snapshot via UpdateTranslate. The command reports no mesh
 * modification.
 */
using UnityEngine;
using Transform = UnityEngine.Transform;
using Zenrovik.UModeler.UI;

namespace Zenrovik.CyneZa.Runtime
{
	public class TranslateTransformCommand : UMXModelerCommandBase
	{
		/// <summary>
		/// Set after the first execution so re-executing keeps the original snapshot instead of the
		/// already moved pose.
		/// </summary>
		[SerializeField]
		private bool backup = false;

		public override UMXCommandModificationType ModificationType
		{
			get
			{
				return UMXCommandModificationType.None;
			}
		}

		[field: SerializeField] public Transform Transform { get; set; }
		[field: SerializeField] public Transform SymmetryTransform { get; set; }

		[field: SerializeField] public Vector3 Pos { get; set; }
		[field: SerializeField] public Quaternion Rot { get; set; }
		[field: SerializeField] public Vector3 Scale { get; set; }


		// World backup values, stored once on the first execution
		[SerializeField] Vector3 worldPosition;
		[SerializeField] Quaternion localRotation;
		[SerializeField] Quaternion worldRotation;
		
		[SerializeField] Vector3 symmetricWorldPosition;
		[SerializeField] Quaternion symmetricLocalRotation;
		[SerializeField] Quaternion symmetricWorldRotation;

		[SerializeField] Vector3 localScale;
		[SerializeField] Vector3 lossyScale;
		[SerializeField] Matrix4x4 modelerLocalToWorld;

		protected override void OnExecute(UMXCommandContext commandContext)
		{
			if (backup == false)
			{
				worldPosition = Transform.position;
				localRotation = Transform.localRotation;
				worldRotation = Transform.rotation;
				
				if (SymmetryTransform != null)
				{
					symmetricWorldPosition = SymmetryTransform.position;
					symmetricLocalRotation = SymmetryTransform.localRotation;
					symmetricWorldRotation = SymmetryTransform.rotation;
				}

				localScale = Transform.localScale;
				lossyScale = Transform.lossyScale;

				// Inverted per axis; a zero axis stays zero rather than dividing by zero.
				if (lossyScale.x != 0.0f)
					lossyScale.x = 1.0f / lossyScale.x;

				if (lossyScale.y != 0.0f)
					lossyScale.y = 1.0f / lossyScale.y;

				if (lossyScale.z != 0.0f)
					lossyScale.z = 1.0f / lossyScale.z;

				modelerLocalToWorld = GetModeler().transform.localToWorldMatrix;

				backup = true;
			}

			UpdateTranslate();
		}
		/// <summary>
		/// Target world position is the snapshot plus Pos, converted into the parent's local space
		/// when there is a parent. Example: start (0,2,0) with Pos (1,0,0) gives (1,2,0).
		/// </summary>
		internal void UpdateTranslate()
		{
			// Compute Translation Relative to Gameobject Coordinate Space
			Vector3 gameObjectDeltaPosition = worldPosition + Pos;
			if (this.Transform.parent != null)
			{
				gameObjectDeltaPosition = Transform.parent.worldToLocalMatrix.MultiplyPoint(gameObjectDeltaPosition);
			}

			UModeler.UI.Application.Current.ApplyTransformModifiedProperties(Transform, gameObjectDeltaPosition, localRotation * Rot, Scale);
			
			
			if(SymmetryTransform != null)
			{
				 // Mirror side uses Pos with X negated, so in the example the mirror moves by
				 // (-1,0,0) from its own start.
				 gameObjectDeltaPosition = Pos;
				 gameObjectDeltaPosition.x = -gameObjectDeltaPosition.x;			 
				 gameObjectDeltaPosition = symmetricWorldPosition + gameObjectDeltaPosition;
				 
				 // The rotation delta's Euler angles are rotated into world space, Y and Z negated
				 // to mirror the rotation to match the negated X, then brought into the mirror's
				 // frame before a quaternion is rebuilt.
				 Vector3 angle = worldRotation * Rot.eulerAngles;
				 angle.y = -angle.y;
				 angle.z = -angle.z;
				 angle = Quaternion.Inverse(symmetricWorldRotation) * angle;
				 
				if (SymmetryTransform.parent != null)
				{
					gameObjectDeltaPosition = SymmetryTransform.parent.worldToLocalMatrix.MultiplyPoint(gameObjectDeltaPosition);
				}
				
				UModeler.UI.Application.Current.ApplyTransformModifiedProperties(SymmetryTransform, gameObjectDeltaPosition, symmetricLocalRotation * Quaternion.Euler(angle), Scale);
			}
		}
		protected override void OnUndo(UMXCommandContext commandContext)
		{
		}

		public TranslateTransformCommand()
		{
			
		}

		/// <summary>
		/// Offsets start at identity, with Scale at the current local scale, since Scale is applied
		/// as an absolute value rather than a delta.
		/// </summary>
		public TranslateTransformCommand(Transform inTransform, Transform inSymmetryTransform)
		{
			Transform = inTransform;
			SymmetryTransform = inSymmetryTransform;
			Pos = Vector3.zero;
			Rot = Quaternion.identity;
			Scale = inTransform.localScale;
		}

		/// <summary>
		/// Accumulates: position and scale add, rotation composes on the right.
		/// </summary>
		public void TranslateDelta(Vector3 pos, Quaternion rot, Vector3 scale)
		{
			Pos += pos;
			Rot = Rot * rot;
			Scale += scale;

			UpdateTranslate();
		}

		/// <summary>
		/// Sets absolute position and rotation offsets; Scale is left unchanged.
		/// </summary>
		public void Translate(Vector3 pos, Quaternion rot)
		{
			Pos = pos;
			Rot = rot;

			UpdateTranslate();
		}
	}
}

/*
 * Moves a set of UVs by scaling, then rotating around PivotPos, then translating. Each result is
 * computed from OriginalUVs rather than the current values, so executing again does not compound
 * the transform. The constructors choose the UV set and pivot: explicit IDs, the current
 * selection, or every UV of one face with the centre of its bounding box as pivot.
 * SetMatchingVector derives rotation, uniform scale and offset from a pair of segments. Results
 * can be snapped to a world grid or to pixels, then loops and the UV build version are refreshed.
 */
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class UVTransformCommand : UVPositionCommand
    {
		[field: SerializeField] public Vector2 Pos { get; set; }
		/// <summary>
		/// Radians, since it is passed straight to Mathf.Cos and Mathf.Sin.
		/// </summary>
		[field: SerializeField] public float   Rot { get; set; }
		[field: SerializeField] public Vector2 Scale { get; set; }
		[field: SerializeField] public Vector2 PivotPos { get; set; }
		[field: SerializeField] public float IncreamentSnap { get; set; }

		[field: SerializeField]
        public float           WorldSnap { get; set; }
        [field: SerializeField]
		public bool            CenterPixel { get; set; }
        [field: SerializeField]
        public Vector2         PixelSize { get; set; } = Vector2.zero;

		public override EdBuildHint BuildHint => EdBuildHint.UVs;

		private UVTransformCommand() { }

		public UVTransformCommand(CyneZaEditableMesh modelerMesh, System.Collections.Generic.IEnumerable<int> inUVIDs, int uvChannel = -1)
		{
			ModelerMesh = modelerMesh ?? throw new System.ArgumentNullException(nameof(modelerMesh));
			// -1 means the channel comes from the current selection.
			UVChannel = uvChannel == -1 ? GetModeler().GetSelection().UVChannel : uvChannel;

			if (inUVIDs != null)
			{
				// With explicit IDs, PivotPos is left unset at Vector2.zero unless a caller sets
				// it, for example through SetMatchingVector.
				UVIDs = inUVIDs.ToArray();
			}
			else
			{
				UVIDs = GetModeler().GetSelection().GetSelectedUVIDs().ToArray();
				PivotPos = GetModeler().GetSelection().CalculateCenterUV();
			}
		}

		//Face UV Center
		public UVTransformCommand(CyneZaEditableMesh modelerMesh, int inFaceID, int uvChannel)
		{
			ModelerMesh = modelerMesh ?? throw new System.ArgumentNullException(nameof(modelerMesh));
			var uvIDs = new System.Collections.Generic.List<int>();
			// Reset before use so the box holds only this face's UVs. Each UV enters as a Vector3
			// with z 0, so the centre's x and y are the UV centre.
			AABB aabb = new AABB();
			aabb.Reset();
			UVChannel = uvChannel;
			using (var iter = new FaceUVIter(GetEdMesh(), inFaceID, UVChannel).GetEnumerator())
			{
				while( iter.MoveNext() )
				{
					int uvid = iter.Current;
					uvIDs.Add( uvid );
					aabb.Add( (Vector3)GetEdMesh().UVPool.GetUV( uvid ) );
				}
			}
			UVIDs = uvIDs.ToArray();
			PivotPos = aabb.GetCenter();
		}

		public UVTransformCommand( CyneZaEditableMesh modelerMesh, System.Collections.Generic.IEnumerable<int> inUVIDs, Vector2 inPivotPos )
		{
			ModelerMesh = modelerMesh ?? throw new System.ArgumentNullException( nameof( modelerMesh ) );
			// This overload always takes the channel from the selection; there is no channel
			// parameter.
			UVChannel = GetModeler().GetSelection().UVChannel;
			if ( inUVIDs != null )
			{
				UVIDs = inUVIDs.ToArray();
			}
			else
			{
				UVIDs = GetModeler().GetSelection().GetSelectedUVIDs().ToArray();
			}
			PivotPos = inPivotPos;
		}

		/// <summary>
		/// Example: move (0,0)→(1,0) and target (2,2)→(2,4) give a signed angle of 90°, Rot π/2,
		/// scale 2 and Pos (2,2). Then (1,0) goes to (2,0), rotates to (0,2) and is offset to
		/// (2,4). Identical move points divide by zero length.
		/// </summary>
		public void SetMatchingVector( Vector2 vectorMove0, Vector2 vectorMove1, Vector2 vectorTarget0, Vector2 vectorTarget1 )
		{
			PivotPos = vectorMove0;
			Vector2 vectorMove = vectorMove1 - vectorMove0;
			Vector2 vectorTarget = vectorTarget1 - vectorTarget0;
			Rot = Mathf.Deg2Rad * Vector2.SignedAngle( vectorMove, vectorTarget );
			float scale = vectorTarget.magnitude / vectorMove.magnitude;
			Scale = new Vector2( scale, scale );
			Pos = vectorTarget0 - vectorMove0;
		}

		override protected void OnExecute( UMXCommandContext commandContext )
		{
			UpdatePosition( commandContext.IsRedoing );
		}

		// make this as a separate function so that the commands deriving from this can override executing function.
		public void UpdatePosition( bool isRedoing )
		{
            // Cosine and sine of Rot form a counterclockwise 2D rotation, applied to each offset
            // from the pivot.
            float a = Mathf.Cos(Rot);
			float b = Mathf.Sin( Rot );

			// The translation is snapped to IncreamentSnap first; each final position is snapped
			// again below.
			var pos = MathUtility.GetSnapPos( Pos, IncreamentSnap );

			for( int i = 0; i < UVIDs.Length; i++ )
			{
				EdUVHelper uvHelper = new EdUVHelper( GetEdMesh(), UVIDs[ i ] );
				// OriginalUVs is indexed in step with UVIDs, and the pivot is subtracted before
				// scaling so both scale and rotation act about PivotPos.
				var relPos = ( OriginalUVs[ i ] - PivotPos ) * Scale;
				relPos = new Vector2( relPos.x * a - relPos.y * b, relPos.x * b + relPos.y * a );
				if ( PixelSize == Vector2.zero )
					uvHelper.UV = MathUtility.GetSnapPos( relPos + pos + PivotPos, WorldSnap );
				else
					uvHelper.UV = MathUtility.GetSnapPixel( relPos + pos + PivotPos, PixelSize, CenterPixel );
			}

			// Loops are refreshed after all UVs are written, and the UV build version is bumped
			// after that so rebuilds pick up the new positions.
			UpdateLoops();
			GetEdMesh().BuildVersion.RefreshVersion( EdBuildHint.UVs );
		}
	}
}

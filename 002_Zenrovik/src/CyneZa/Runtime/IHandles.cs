using UnityEngine;
using UnityEngine.Rendering;

namespace Zenrovik.CyneZa.Runtime
{
	/// <summary>
	///   <para>Exposes methods for editing scene objects.</para>
	/// </summary>
	public abstract class IHandles
	{
		/// <summary>
		///   <para>Set depth test that is used when drawing handles.</para>
		/// </summary>
		public abstract void SetZTest(CompareFunction compareFun);

		/// <summary>
		///   <para>Set color used by Handles.</para>
		/// </summary>
		/// <param name="color">The color.</param>
		public abstract void SetColor(Color color);

		/// <summary>
		///   <para>Get color that is used when drawing the Handles.</para>
		/// </summary>
		/// <returns>
		///   <para>Color.</para>
		/// </returns>
		public abstract Color GetColor();

		/// <summary>
		///   <para>Get color that is used for selected Handles.</para>
		/// </summary>
		public abstract Color GetSelectedColor();

		/// <summary>
		///   <para>Set matrix that is used when drawing the Handles, for example if you want to show Gizmo based in it.</para>
		/// </summary>
		public abstract void SetMatrix(Matrix4x4 matrix);

		/// <summary>
		///   <para>Get matrix that is used when drawing the Handles.</para>
		/// </summary>
		/// <returns>
		///   <para>Matrix.</para>
		/// </returns>
		public abstract Matrix4x4 GetMatrix();


		/// <summary>
		///   <para>Begin drawing Handles and GUI elements that are not pickable inside a 2D user interface.</para>
		/// </summary>
		public abstract void BeginGUI();

		/// <summary>
		///   <para>Ends a GUI block and restores GUI event handling.</para>
		/// </summary>
		public abstract void EndGUI();
		//
		// 요약:
		//     ///
		//     Draw a disc in 3D space.
		//
		// 매개 변수:
		//   center:
		//     Position in 3D space.
		//
		//   normal:
		//     Normal of the disc.
		//
		//   radius:
		//     Radius of the disc.
		public abstract void DrawWireDisc(Vector3 center, Vector3 normal, float radius);
		//
		// 요약:
		//     ///
		//     Draw a solid disc in 3D space.
		//
		// 매개 변수:
		//   center:
		//     Position in 3D space.
		//
		//   normal:
		//     Normal of the disc.
		//
		//   radius:
		//     Radius of the disc.
		public abstract void DrawSolidDisc(Vector3 center, Vector3 normal, float radius);

		public abstract void DrawText(Vector3 pos, string text, Color color, int fontSize, TextAnchor alignment = TextAnchor.UpperLeft);

		//
		// 요약:
		//     ///
		//     Make a text label positioned in 3D space.
		//
		// 매개 변수:
		//   position:
		//     Position in 3D space.
		//
		//   text:
		//     Text to display, either a string or an object whose ToString() function will
		//     be called.
		//
		//   style:
		//     Optional GUI style.
		public abstract void Label(Vector3 position, string text, GUIStyle style = null);

		/// <summary>
		///   <para>Draw a line between the specified points.</para>
		/// </summary>
		/// <param name="p0">Start of the line.</param>
		/// <param name="p1">End of the line.</param>
		public abstract void DrawLine(Vector3 p0, Vector3 p1, float thickness = 0f);
		public abstract void DrawLines(Vector3[] lineSegments, float thickness = 0f);
		/// <summary>
		///   <para>Draw a set of lines.</para>
		/// </summary>
		/// <param name="points">Array of points to use for line end points.</param>
		/// <param name="segmentIndices">Pair of indices for each line to draw.</param>
		public abstract void DrawLines(Vector3[] points, int[] segmentIndices, float thickness = 0f);
		public abstract void DrawAALine(Vector3 p0, Vector3 p1, float thickness);
		public abstract void DrawCube(Vector3 pos, float size);
		/// <summary>
		///   <para>Draw a cylinder.</para>
		/// </summary>
		/// <param name="pos">The position.</param>
		/// <param name="rot">The rotation.</param>
		/// <param name="size">The size.</param>
		public abstract void DrawCylinder(Vector3 pos, Quaternion rot, float size);
		public abstract void DrawDotCap(Vector3 pos, Quaternion rot, float size);
		public abstract void DrawCircleCap(Vector3 pos, Quaternion rot, float size);
		public abstract void DrawSphere(Vector3 pos, float radius);

		//
		// 요약:
		//     ///
		//     Draw a line between v0 and v1 with an arrow at each end.
		//
		// 매개 변수:
		//   camera:
		//     Camera to use.
		public void DrawBothArrows(Camera camera, Vector3 v0, Vector3 v1)
		{
			v0 = CyneZaEditableMeshUtility.GetCurrentWorldTM().MultiplyPoint3x4(v0);
			v1 = CyneZaEditableMeshUtility.GetCurrentWorldTM().MultiplyPoint3x4(v1);
			float cameraDist = Vector3.Distance(camera.transform.position, v0);
			float v0ArrowCapSize = 0.025f * cameraDist;
			float v1ArrowCapSize = 0.025f * Vector3.Distance(camera.transform.position, v1);
			DrawArrowCap(v0 + (v0ArrowCapSize * (v1 - v0).normalized * 0.5f), Quaternion.FromToRotation(Vector3.forward, (v0 - v1).normalized), v0ArrowCapSize);
			DrawArrowCap(v1 + (v1ArrowCapSize  * (v0 - v1).normalized * 0.5f), Quaternion.FromToRotation(Vector3.forward, (v1 - v0).normalized), v1ArrowCapSize);
			DrawAALine(v0, v1, 2f);
		}

		public void DrawTextWithBackRect(Camera camera, Vector3 pos, string text, Color backColor, int fontSize)
		{
			// char size 7 가정
			SetColor(backColor);
			Vector3 textPos = CyneZaEditableMeshUtility.GetCurrentWorldTM().MultiplyPoint(pos);
			if (camera.WorldToScreenPoint(textPos).z > 0)
			{
				DrawRect2D(camera, camera.WorldToScreenPoint(textPos) + new Vector3(-2, -2), camera.WorldToScreenPoint(textPos) + new Vector3(ScreenScaledFactor.x * text.Length * 7, ScreenScaledFactor.y * (-16)), backColor, backColor);
				DrawText(textPos, text, Color.white, fontSize);
			}
		}

		public abstract void DrawArrowCap(Vector3 pos, Quaternion rot, float size);
		//
		// 요약:
		//     ///
		//     Make a position handle.
		//
		// 매개 변수:
		//   position:
		//     The position of the handle.
		//
		//   rotation:
		//     The rotation of the handle.
		public abstract bool PositionHandle(Vector3 pos, Quaternion rot, out Vector3 newPos);
		//
		// 요약:
		//     ///
		//     Make a rotation handle that is used for rotating things in 3D space.
		//
		// 매개 변수:
		//   rotation:
		//     The rotation of the handle.
		//
		//   position:
		//     Position of the object.
		public abstract bool RotationHandle(Quaternion rot, Vector3 pos, out Quaternion newRot);
		//
		// 요약:
		//     ///
		//     Make an interactive scale handle.
		//
		// 매개 변수:
		//   size:
		//     The size.
		//
		//   position:
		//     The position.
		//
		//   rotation:
		//     The rotation.
		public abstract bool ScaleHandle(Vector3 scale, Vector3 pos, Quaternion rot, float size, out Vector3 newScale);
		public abstract void CubeHandleCap(Vector3 position, Quaternion rotation, float size, EventType eventType);
		/// <summary>
		///   <para>Draw a camera-facing, outlined square in 3D space.</para>
		/// </summary>
		/// <param name="rect">Rectangle to draw.</param>
		/// <param name="faceColor">Color of the face of the rectangle.</param>
		/// <param name="outlineColor">Color of the outline of the rectangle.</param>
		public abstract void DrawSolidRectangleWithOutline(Rect rect, Color faceColor, Color outlineColor);
		/// <summary>
		///   <para>Draw a solid rectangle with an outline.</para>
		/// </summary>
		/// <param name="verts">The coordinates of the vertices of the rectangle.</param>
		/// <param name="faceColor">The color of the rectangle.</param>
		/// <param name="outlineColor">The color of the outline (if any).</param>
		public abstract void DrawSolidRectangleWithOutline(Vector3[] verts, Color faceColor, Color outlineColor);

		public void DrawRect2D(Camera camera, Vector2 p0, Vector2 p1, Color faceColor, Color outlineColor)
		{
			Rect pixelRect = camera.pixelRect;
			if (p0.x < pixelRect.xMax && p1.x >= pixelRect.xMin && p1.y < pixelRect.yMax && p0.y >= pixelRect.yMin)
			{
				IHandles iHandles = this;
				float depth = camera.nearClipPlane + 10f;
				Vector3[] verts = new Vector3[]
				{
							camera.ScreenToWorldPoint(new Vector3(p0.x, p0.y, depth)),
							camera.ScreenToWorldPoint(new Vector3(p1.x, p0.y, depth)),
							camera.ScreenToWorldPoint(new Vector3(p1.x, p1.y, depth)),
							camera.ScreenToWorldPoint(new Vector3(p0.x, p1.y, depth))
				};
				Color color = iHandles.GetColor();
				iHandles.SetColor(faceColor);
				iHandles.DrawSolidRectangleWithOutline(verts, faceColor, outlineColor);
				iHandles.SetColor(color);
			}
		}
		//
		// 요약:
		//     ///
		//     Make a 3D cone handle.
		//
		// 매개 변수:
		//   position:
		//     Position in 3D space.
		//
		//   rotation:
		//     Rotation.
		//
		//   size:
		//     Size of the cone.
		//
		//   eventType:
		//     Used internally for hot control tracking.
		public abstract void ConeHandleCap(Vector3 position, Quaternion rotation, float size, EventType eventType);
		//
		// 요약:
		//     ///
		//     Draw a solid circular arc (like pac-man).
		//
		// 매개 변수:
		//   center:
		//     Center of the arc.
		//
		//   normal:
		//     Normal of the circle to which the arc belongs.
		//
		//   from:
		//     Vector from center of the circle to start of the arc.
		//
		//   angle:
		//     Angle of the arc.
		//
		//   radius:
		//     Radius of the circle.
		public abstract void DrawSolidArc(Vector3 center, Vector3 normal, Vector3 from, float angle, float radius);

		public abstract Color HandleColor { get; set; }
		//
		// 요약:
		//     ///
		//     Returns the color used for the x-axis in the Scene View.
		//
		// 설명:
		//     Getter for the constant x axis color. Useful for making tools which act like
		//     the built-in translate/rotate/scale tools.
		public abstract Color XAxisColor { get; }
		//
		// 요약:
		//     ///
		//     Returns the color used for the y-axis in the Scene View.
		//
		// 설명:
		//     Getter for the constant y axis color. Useful for making tools which act like
		//     the built-in translate/rotate/scale tools.
		public abstract Color YAxisColor { get; }
		//
		// 요약:
		//     ///
		//     Returns the color used for the z-axis in the Scene View.
		//
		// 설명:
		//     Getter for the constant z axis color. Useful for making tools which act like
		//     the built-in translate/rotate/scale tools.
		public abstract Color ZAxisColor { get; }
		//
		// 요약:
		//     ///
		//     Returns the color used for selected objects.
		//
		// 설명:
		//     Getter for the constant selected object color. Useful for making tools which act
		//     like the built-in translate/rotate/scale tools.
		public abstract Color SelectedColor { get; }

		public static Vector2 ScreenScaledFactor { get; set; } = Vector2.one;

		public abstract float GetHandleSize(Vector3 position);

		public static float GetHandleSize(Matrix4x4 matrix, Vector3 position, float pixelSize)
		{
			Camera camera = Camera.current;
			if (camera == null)
			{
				return 20f;
			}
			position = matrix.MultiplyPoint(position);
			Transform transform = camera.transform;
			Vector3 cameraPosition = transform.position;
			float d = Vector3.Dot(position - cameraPosition, transform.TransformDirection(new Vector3(0f, 0f, 1f)));
			Vector3 a = camera.WorldToScreenPoint(cameraPosition + transform.TransformDirection(new Vector3(0f, 0f, d)));
			Vector3 b = camera.WorldToScreenPoint(cameraPosition + transform.TransformDirection(new Vector3(1f, 0f, d)));
			float screenDistance = (a - b).magnitude;
			return pixelSize / Mathf.Max(screenDistance, 0.0001f);
		}
	}
}

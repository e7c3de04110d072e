/*
 * Lazily creates shared materials and wraps Unity's immediate-mode GL calls. Callers bracket
 * drawing with Begin and End; the Draw helpers only emit vertices, so the mode passed to Begin
 * decides how they join. DrawLine, DrawCircle and DrawQuadLine emit vertex pairs for lines,
 * DrawTriangle emits triples, and DrawQuad emits four. Begin rewrites the depth settings on the
 * one shared Material, so they hold per batch.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
	public class GLUtility
	{
		private static Material previewMaterial;

		public static Material PreviewMaterial
		{
			get
			{
				// Unity's null check also catches a destroyed material, so it is recreated on the
				// next access.
				if (previewMaterial == null)
				{
					previewMaterial = new Material(Shader.Find("Unlit/Texture"));
					// HideAndDontSave keeps the material out of saved scenes and from being
					// unloaded with them.
					previewMaterial.hideFlags = HideFlags.HideAndDontSave;
					previewMaterial.color = Color.white;
				}
				return previewMaterial;
			}
		}

		private static Material material;

		public static Material Material
		{
			get
			{
				if (material == null)
				{
					material = new Material(Shader.Find("Hidden/Internal-Colored"));
					material.hideFlags = HideFlags.HideAndDontSave;
					// Source-alpha and one-minus-source-alpha blending gives standard
					// transparency, and culling is off so both faces draw.
					material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
					material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
					material.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
					material.SetInt("_ZWrite", 1);
					material.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Less);
				}
				return material;
			}
		}

		public static void Begin(int mode, bool zTest = true)
		{
			// With zTest, the batch writes depth and keeps only nearer fragments; without it, the
			// batch never writes depth and always draws over what is there.
			if (zTest)
			{
				Material.SetInt("_ZWrite", 1);
				Material.SetInt("_ZTest",
					(int)UnityEngine.Rendering.CompareFunction.Less);
			}
			else
			{
				Material.SetInt("_ZWrite", 0);
				Material.SetInt("_ZTest",
					(int)UnityEngine.Rendering.CompareFunction.Always);
			}

			// The pass must be set before GL.Begin for the material's state to apply to this
			// batch.
			Material.SetPass(0);
			GL.Begin(mode);
		}

		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1.0f)
		{
			GL.Clear(clearDepth, clearColor, backgroundColor, depth);
		}

		public static void SetColor(Color color)
		{
			GL.Color(color);
		}

		public static void End()
		{
			GL.End();
		}

		public static void DrawLine(Vector3 v0, Vector3 v1)
		{
			GL.Vertex(v0);
			GL.Vertex(v1);
		}

		public static void DrawTriangle(Vector3 v0, Vector3 v1, Vector3 v2)
		{
			GL.Vertex(v0);
			GL.Vertex(v1);
			GL.Vertex(v2);
		}

		public static void DrawCircle(Vector3 p, float r, int segment = 20)
		{
			DrawCircle(p, Vector3.right * r, Vector3.up * r, segment);
		}
		public static void DrawCircle(Vector3 p, Vector3 right, Vector3 up, int segment = 20)
		{
			// Starts at angle 0 (p + up) and steps by 2π/segment back to the start. With segment 4
			// the points are up, right, -up, -right, up, giving four lines; right and up of
			// unequal length trace an ellipse.
			var prevPoint = p + up;
			for (int i = 1; i <= segment; ++i)
			{
				var rad = 2 * Mathf.PI * i / segment;
				var currPoint = p + up * Mathf.Cos(rad) + right * Mathf.Sin(rad);
				DrawLine(prevPoint, currPoint);
				prevPoint = currPoint;
			}
		}

		/// <summary>
		/// Outlines an axis-aligned rectangle as four line pairs; the v1 corner keeps v1.z, and the
		/// other corners use v0.z.
		/// </summary>
		public static void DrawQuadLine(Vector3 v0, Vector3 v1)
		{
			GL.Vertex(v0);
			GL.Vertex(new Vector3(v1.x, v0.y, v0.z));

			GL.Vertex(new Vector3(v1.x, v0.y, v0.z));
			GL.Vertex(v1);

			GL.Vertex(v1);
			GL.Vertex(new Vector3(v0.x, v1.y, v0.z));

			GL.Vertex(new Vector3(v0.x, v1.y, v0.z));
			GL.Vertex(v0);
		}

		public static void DrawQuad(Vector3 v0, Vector3 v1, Vector3 v2, Vector3 v3)
		{
			GL.Vertex(v0);
			GL.Vertex(v1);
			GL.Vertex(v2);
			GL.Vertex(v3);
		}

		public static void PushMatrix()
		{
			GL.PushMatrix();
		}

		public static void PopMatrix()
		{
			GL.PopMatrix();
		}

		public static void Viewport(Rect pixelRect)
		{
			GL.Viewport(pixelRect);
		}

		public static void LoadIdentity()
		{
			GL.LoadIdentity();
		}

		public static void LoadProjectionMatrix(Matrix4x4 proj)
		{
			GL.LoadProjectionMatrix(proj);
		}
	}

}

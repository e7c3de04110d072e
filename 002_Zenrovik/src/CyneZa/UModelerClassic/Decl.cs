/*
 * Holds shared tolerances and sizes, small serializable records for vertices, index pairs, UV
 * settings and edges, and Comparer helpers for approximate equality. Comparer overloads test each
 * component against an absolute tolerance that defaults to Decl.kEpsilon. The generic overload
 * picks a concrete overload from the runtime type of T.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.UModelerClassic {
public class Decl
{
    /// <summary>
    /// Default tolerance for every Comparer overload that takes no epsilon argument.
    /// </summary>
    public const float kEpsilon = 0.0001f;
    public const float glueEpsilon = 0.002f;
    public const float kMaximum = 1000f;
    public const float kBevelEpsilon = 0.001f; // 斜めポリ(端点少し外)による擬似的な面取り
    public const float kToleranceScreenDist = 7.0f; // VertBoxHit/EdgeHitで使用

    public const float kVertexAABBSize = 0.015f;
    public const float kVertexSize = 12.5f; // ビューポートでの頂点表示サイズ

    public const string titleColor = "#F05742ff";
    public const string hotkeyColor = "#007f60ff"; // DrawMenu時使用

    // gui
    public const int iconSize = 26;
    public const int iconGroupSize = iconSize;

}

[Serializable]
public class Vertex {
    public Vector3 pos;
    public Vector2 uv;
    public Color color;
}

[Serializable]
public class IndexPair {
    public int i0_;
    public int i1_;
}

[Serializable]
public class UVParameter
{
    [SerializeField] public Vector2 shift = Vector2.zero; // テクスチャ上での移動量（単位は都度調整）
    [SerializeField] public Vector2 scale = Vector2.one;  // テクスチャ上でのスケール
    [SerializeField] public float rotation;
}

public class Comparer {
    public static bool IsEquivalent(Vector3 v0, Vector3 v1) {
        return IsEquivalent(v0, v1, Decl.kEpsilon);
    }

    /// <summary>
    /// Each axis is checked on its own with a strict less-than, so the test is a box, not a
    /// distance. With 0.0001, (0,0,0) and (0.00009,0,0.00009) match, while a difference of exactly
    /// 0.0001 on one axis does not.
    /// </summary>
    public static bool IsEquivalent(Vector3 v0, Vector3 v1, float kEpsilon) {
        return 
        Mathf.Abs(v0.x - v1.x) < kEpsilon &&
        Mathf.Abs(v0.y - v1.y) < kEpsilon && 
        Mathf.Abs(v0.z - v1.z) < kEpsilon;
    }

    /// <summary>
    /// No Vector2 overload takes a custom tolerance; this one always uses Decl.kEpsilon.
    /// </summary>
    public static bool IsEquivalent(Vector2 v0, Vector2 v1) {
        return 
        Mathf.Abs(v0.x - v1.x) < Decl.kEpsilon &&
        Mathf.Abs(v0.y - v1.y) < Decl.kEpsilon ;
    }

    public static bool IsEquivalent(float v0, float v1) {
        return IsEquivalent(v0, v1, Decl.kEpsilon);
    }
    public static bool IsEquivalent(float v0, float v1, float epsilon) {
        return Mathf.Abs(v0 - v1) < epsilon;
    }

    /// <summary>
    /// Compares all four channels, alpha included, with the default tolerance.
    /// </summary>
    public static bool IsEquivalent(Color color0, Color color1) {
        return 
            IsEquivalent(color0.r, color1.r) &&
            IsEquivalent(color0.g, color1.g) &&
            IsEquivalent(color0.b, color1.b) &&
            IsEquivalent(color0.a, color1.a);
    }

    /// <summary>
    /// Only Vector3, Vector2 and float are dispatched; any other T, Color included, returns false
    /// even for identical values.
    /// </summary>
    public static bool IsEquivalent<T>(T v0, T v1) {
        if(typeof(T) == typeof(Vector3) ) {
            // Casting through object is needed because a type parameter cannot be converted
            // straight to Vector3.
            return IsEquivalent((Vector3)(object)v0, (Vector3)(object)v1) ;
        }
        if(typeof(T) == typeof(Vector2) ) {
            return IsEquivalent((Vector2)(object)v0, (Vector2)(object)v1) ;
        }
        if(typeof(T) == typeof(float) ) {
            return IsEquivalent((float)(object)v0, (float)(object)v1) ;
        }

        return false;
    }
}

public class HitResult {
    public float t;
    public Vector2 pos;
}

public class VertexEdge {
    public Vertex v0;
    public Vertex v1;
}

[Serializable]
public class Edge {
    public Vector3 p0;
    public Vector3 p1;
}

[Serializable]
public class ExtendedEdge : Edge {
    // 各頂点の法線方向の辺を表すための拡張　Vi + f*Vn
}

public class Line2D {
}

}

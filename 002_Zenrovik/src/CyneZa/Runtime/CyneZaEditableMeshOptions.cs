/*
 * Serializable settings record for an editable mesh: three flags, a hotspot channel byte and four
 * float parameters, with no behavior. OptionCount is static, so Unity does not serialize it with
 * instances.
 */
using System;

using UnityEngine;
using UnityEngine.Rendering;

using MessagePack;
using MessagePack.Resolvers;
using MessagePack.Formatters;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
        public struct CyneZaEditableMeshOptions
        {
            public bool RecalculateTangents;
            public bool AutoGenerateMeshCollider;
            public bool SaveInSceneFolder;
            public byte AutoHotspotChannel;

            public float angleError;
            public float areaError;
            public float hardAngle;
            public float packMargin;

            public static int OptionCount = 4;
        }
}

/*
 * Combinable prefab status bit flags and a length mode of total or interval.
 */
using System;

namespace Zenrovik.CyneZa.Runtime
{
    [Flags]
    public enum CyneZaFlags
    {
        None = 0,
        IsPrefabAsset = 0x1,
        IsPrefabInstance = 0x2,
        IsRegularPrefab = 0x4,
        IsAnyPrefab = 0x8,
    }

    public enum LengthType
    {
        Total,
        Interval
    }
}

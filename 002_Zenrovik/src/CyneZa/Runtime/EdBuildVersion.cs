/*
 * Tracks per-channel version counters for a built mesh, plus a source GUID and a topology flag,
 * and turns differences between two such records into rebuild hints. BuildCheck compares a stored
 * version with a newer one and reports the channels that changed. UpdateVersionPartial then copies
 * just those counters across, and RefreshVersion bumps counters after edits. ToString and
 * FromString use the same comma-separated key=value text, so a version survives a round trip
 * through a string.
 */
using System;

namespace Zenrovik.CyneZa.Runtime
{
    [System.Serializable]
    public struct EdBuildVersion
    {
        public string   ModifierGUID;
        public int      PosVersion;
        public int      ColorVersion;
        public int      UVVersion;
        public int      BoneWeightVersion;
        public int      IndexVersion;
        public bool     OptimizedTopology;
        public int      TransformVersion;
        public EdBuildVersion(string ModifierGUID, int StartVersion)
        {
            this.ModifierGUID = ModifierGUID;
            PosVersion = StartVersion;
            ColorVersion = StartVersion;
            UVVersion = StartVersion;
            IndexVersion = StartVersion;
            BoneWeightVersion = StartVersion;
            TransformVersion = StartVersion;
            OptimizedTopology = false;
        }

        public EdBuildVersion(EdBuildVersion sourceVersion)
        {
            this.ModifierGUID       = sourceVersion.ModifierGUID;
            this.PosVersion         = sourceVersion.PosVersion;
            this.ColorVersion       = sourceVersion.ColorVersion;
            this.UVVersion          = sourceVersion.UVVersion;
            this.IndexVersion       = sourceVersion.IndexVersion;
            this.BoneWeightVersion  = sourceVersion.BoneWeightVersion;
            this.OptimizedTopology  = sourceVersion.OptimizedTopology;
            this.TransformVersion   = sourceVersion.TransformVersion;
        }
        /// <summary>
        /// Adds to the caller's hint rather than clearing it, so a hint that is not Nothing on
        /// entry makes the result true even when the versions are equal. A different GUID or a
        /// different index version replaces hint with All; OptimizedTopology is not compared.
        /// Example: stored Pos=3 and new Pos=4, with everything else equal and hint starting at
        /// Nothing, gives hint=Positions and true.
        /// </summary>
        public bool BuildCheck(EdBuildVersion newVersion, ref EdBuildHint hint)
        {
            if (newVersion.ModifierGUID != ModifierGUID)
            {
                hint = EdBuildHint.All;
            }
            else
            {
                if(PosVersion       != newVersion.PosVersion) hint |= EdBuildHint.Positions;
                if(UVVersion        != newVersion.UVVersion) hint |= EdBuildHint.UVs;
                if(ColorVersion     != newVersion.ColorVersion) hint |= EdBuildHint.Colors;
                if(IndexVersion     != newVersion.IndexVersion) hint = EdBuildHint.All;
                if(BoneWeightVersion!= newVersion.BoneWeightVersion) hint |= EdBuildHint.Weight;
                if(TransformVersion != newVersion.TransformVersion) hint |= EdBuildHint.Transform;
            }

            return hint != EdBuildHint.Nothing;
        }
        /// <summary>
        /// The GUID is always taken from updateVersion, while each counter is copied only when
        /// partial carries its flag; OptimizedTopology is left unchanged.
        /// </summary>
        public void UpdateVersionPartial(EdBuildVersion updateVersion, EdBuildHint partial)
        {
            if (ModifierGUID != updateVersion.ModifierGUID)
                ModifierGUID = updateVersion.ModifierGUID;

            if (partial.CheckHint(EdBuildHint.Positions))
            {
                PosVersion = updateVersion.PosVersion;
            }
            if (partial.CheckHint(EdBuildHint.Colors)) { ColorVersion = updateVersion.ColorVersion; }
            if (partial.CheckHint(EdBuildHint.UVs)) { UVVersion = updateVersion.UVVersion; }
            if (partial.CheckHint(EdBuildHint.Indices)) { IndexVersion = updateVersion.IndexVersion; }
            if (partial.CheckHint(EdBuildHint.Weight)) { BoneWeightVersion = updateVersion.BoneWeightVersion; }
            if (partial.CheckHint(EdBuildHint.Transform)) { TransformVersion = updateVersion.TransformVersion; }
        }

        /// <summary>
        /// Increments each counter whose flag is in hint and returns the updated struct by value.
        /// Example: Pos=2 and UV=5 with hint Positions|UVs become Pos=3 and UV=6. When called on a
        /// copy of the struct, the increments land in that copy.
        /// </summary>
        public EdBuildVersion RefreshVersion(EdBuildHint hint)
        {
            if (hint.CheckHint(EdBuildHint.Positions)) { PosVersion++; }
            if (hint.CheckHint(EdBuildHint.Colors)) { ColorVersion++; }
            if (hint.CheckHint(EdBuildHint.UVs)) { UVVersion++; }
            if (hint.CheckHint(EdBuildHint.Indices)) { IndexVersion++; }
            if (hint.CheckHint(EdBuildHint.Weight)) { BoneWeightVersion++; }
            if (hint.CheckHint(EdBuildHint.Transform)) { TransformVersion++; }
            return this;
        }

        /// <summary>
        /// Every field is assigned before FromString runs, because a struct constructor must fully
        /// assign the struct before it calls an instance method.
        /// </summary>
        public EdBuildVersion(string version)
        {
            ModifierGUID = string.Empty;
            PosVersion = 0;
            ColorVersion = 0;
            UVVersion = 0;
            IndexVersion = 0;
            BoneWeightVersion = 0;
            TransformVersion = 0;
            OptimizedTopology = false;

            FromString(version);
        }

        public void FromString(string version)
        {
            // Null or empty text returns before the reset below, so the current values are kept.
            if (string.IsNullOrEmpty(version))
                return;

            string[] arrVersion = version.Split(',');

            ModifierGUID = string.Empty;
            PosVersion = 0;
            ColorVersion = 0;
            UVVersion = 0;
            IndexVersion = 0;
            BoneWeightVersion = 0;
            TransformVersion = 0;
            OptimizedTopology = false;

            // Text with fewer than six comma-separated parts leaves everything at the reset
            // values. Otherwise each part must split on '=' into exactly two pieces, and unknown,
            // missing or malformed parts are skipped. A failed TryParse writes 0 or false.
            // Example: "Pos=1,Color=2,UV=3,Idx=4,BW=5,Transform=6" has six parts, so the counters
            // are read while GUID stays empty and OptimizedTopology stays false.
            if (arrVersion.Length >= 6)
            {
                foreach(var kv in arrVersion)
                {
                    string[] keyvalue = kv.Split('=');
                    if (keyvalue != null && keyvalue.Length == 2)
                    {
                        switch (keyvalue[0])
                        {
                            case "GUID": ModifierGUID = keyvalue[1]; break;
                            case "Pos": int.TryParse(keyvalue[1], out PosVersion); break;
                            case "Color": int.TryParse(keyvalue[1], out ColorVersion); break;
                            case "UV": int.TryParse(keyvalue[1], out UVVersion); break;
                            case "Idx": int.TryParse(keyvalue[1], out IndexVersion); break;
                            case "BW": int.TryParse(keyvalue[1], out BoneWeightVersion); break;
                            case "Optimized": bool.TryParse(keyvalue[1], out OptimizedTopology); break;
                            case "Transform": int.TryParse(keyvalue[1], out TransformVersion); break;
                        }
                    }

                }
            }
        }
        
        /// <summary>
        /// Unlike BuildCheck, equality also compares OptimizedTopology.
        /// </summary>
        public static bool operator ==(EdBuildVersion a, EdBuildVersion b)
        {
            return a.ModifierGUID == b.ModifierGUID && 
                   a.PosVersion == b.PosVersion && a.ColorVersion == b.ColorVersion && a.UVVersion == b.UVVersion && a.IndexVersion == b.IndexVersion &&
                   a.BoneWeightVersion == b.BoneWeightVersion && a.TransformVersion == b.TransformVersion && a.OptimizedTopology == b.OptimizedTopology;
        }
        
        public static bool operator !=(EdBuildVersion a, EdBuildVersion b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return $"GUID={ModifierGUID},Pos={PosVersion},Color={ColorVersion},UV={UVVersion},Idx={IndexVersion},BW={BoneWeightVersion},Optimized={OptimizedTopology},Transform={TransformVersion}";
        }

        public override bool Equals(object obj)
        {
            if(obj is EdBuildVersion)
            {
                var buildVesion = (EdBuildVersion)obj;
                return buildVesion == this;
            }

            return false;
        }

        /// <summary>
        /// Mixes only the counters; GUID and OptimizedTopology are left out, so equal values still
        /// hash the same.
        /// </summary>
        public override int GetHashCode()
        {
            return PosVersion ^ ColorVersion ^ UVVersion ^ IndexVersion ^ BoneWeightVersion ^ TransformVersion;
        }
    }
}

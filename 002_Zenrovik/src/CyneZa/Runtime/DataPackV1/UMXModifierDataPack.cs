/*
 * Acts as the base pack for each modifier type. It holds the common enabled, object-mode, build
 * version and name fields, and its Union attributes let MessagePack store a modifier array
 * polymorphically by tag. Subclasses add their own keys and call these base methods first.
 */
using System;
using Zenrovik.CyneZa.Runtime.MessagePack;

namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
    /// <summary>
    /// Union tags 0 to 10 identify each concrete pack in stored data, so each existing tag must
    /// keep its type.
    /// </summary>
    [Union(0, typeof(BendModifierDataPack))]
    [Union(1, typeof(FFD2x2x2ModifierDataPack))]
    [Union(2, typeof(FFD3x3x3ModifierDataPack))]
    [Union(3, typeof(FFD4x4x4ModifierDataPack))]
    [Union(4, typeof(MirrorModifierDataPack))]
    [Union(5, typeof(PushModifierDataPack))]
    [Union(6, typeof(ShellModifierDataPack))]
    [Union(7, typeof(SubdivideModifierDataPack))]
    [Union(8, typeof(DecimateModifierDataPack))]
    [Union(9, typeof(LinearArrayModifierDataPack))]
    [Union(10, typeof(RadialArrayModifierDataPack))]
    [MessagePackObject]
    public abstract class UMXModifierDataPack
    {
        [IgnoreMember]
        public abstract Type ModifierType { get; }

        [Key(0)]
        public bool IsEnabled { get; set; }
        [Key(1)]
        public bool IsObjectMode { get; set; }
        [Key(2)]
        public string BuildVersion { get; set; }
        [Key(3)]
        public string InBuildVersion { get; set; }
        /// <summary>
        /// Name uses key 100, clear of the low keys that subclasses such as the radial array pack
        /// add from 4 upward.
        /// </summary>
        [Key(100)]
        public string Name { get; set; }

        public virtual void Deserialize(OperatorModifier operatorModifier)
        {
            // A null or empty stored name keeps the modifier's current name.
            if (!string.IsNullOrEmpty(this.Name))
            {
                operatorModifier.Name = this.Name;
            }
            operatorModifier.IsEnabled = this.IsEnabled;
            operatorModifier.IsObjectMode = this.IsObjectMode;
            operatorModifier.BuildVersion.FromString(this.BuildVersion);
            operatorModifier.InBuildVersion.FromString(this.InBuildVersion);
        }

        public virtual void Serialize(OperatorModifier operatorModifier)
        {
            this.Name = operatorModifier.Name;
            this.IsEnabled = operatorModifier.IsEnabled;
            this.IsObjectMode = operatorModifier.IsObjectMode;
            this.BuildVersion = operatorModifier.BuildVersion.ToString();
            this.InBuildVersion = operatorModifier.InBuildVersion.ToString();
        }
    }
}

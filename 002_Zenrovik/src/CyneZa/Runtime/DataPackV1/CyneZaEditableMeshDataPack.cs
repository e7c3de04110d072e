/*
 * Packs an editable mesh into nested MessagePack data packs and restores it: the source mesh, the
 * ordered modifier stack with its current index, texture paint layers, the material list with its
 * selected index, local options and the hotspot link. Deserialize clears and refills the mesh's
 * modifier, material and texture paint collections in place rather than replacing them.
 */
using System.Collections.ObjectModel;
using Zenrovik.UModeler.Loggings;
using Zenrovik.CyneZa.Runtime.MessagePack;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
    [MessagePackObject]
    public struct CyneZaEditableMeshDataPack : Runtime.CyneZaEditableMeshDataPack
    {
        [Key(0)]
        public SourceMeshDataPack sourceMesh;
        [Key(1)]
        public UMXModifierDataPack[] modifiers;
        [Key(2)]
        public int modifiersCurrentIndex;
        [Key(3)]
        public TexturePaintDataPack[] texturepaintdata;
        [Key(4)]
        public int materialIndex;
        [Key(5)]
        public UnityMaterialObjectLink[] materials;
        [Key(6)]
        public CyneZaEditableMeshOptionDataPack options;
        [Key(7)]
        public CyneZaHotspotObjectLink hotspotObjectLink;

        public void Serialize(CyneZaEditableMesh modelerMesh)
        {
            this.sourceMesh.Serialize(modelerMesh.SourceMesh);

            if (modelerMesh.Modifiers != null)
            {
                this.modifiersCurrentIndex = modelerMesh.Modifiers.CurrentIndex;
                this.modifiers = new UMXModifierDataPack[modelerMesh.Modifiers.Count];
                for (var i = 0; i < modelerMesh.Modifiers.Count; ++i)
                {
                    OperatorModifier modifier = (OperatorModifier)modelerMesh.Modifiers[i];
                    UMXModifierDataPack modifierDataPack;
                    // Picks the concrete pack type for the runtime modifier type; each pack's
                    // ModifierType lets Deserialize recreate the same modifier.
                    if (modifier is BendModifier) modifierDataPack = new BendModifierDataPack();
                    else if (modifier is FFD2x2x2Modifier) modifierDataPack = new FFD2x2x2ModifierDataPack();
                    else if (modifier is FFD3x3x3Modifier) modifierDataPack = new FFD3x3x3ModifierDataPack();
                    else if (modifier is FFD4x4x4Modifier) modifierDataPack = new FFD4x4x4ModifierDataPack();
                    else if (modifier is MirrorModifier) modifierDataPack = new MirrorModifierDataPack();
                    else if (modifier is PushModifier) modifierDataPack = new PushModifierDataPack();
                    else if (modifier is ShellModifier) modifierDataPack = new ShellModifierDataPack();
                    else if (modifier is SubdivideModifier) modifierDataPack = new SubdivideModifierDataPack();
                    else if (modifier is DecimateModifier) modifierDataPack = new DecimateModifierDataPack();
                    else if (modifier is LinearArrayModifier) modifierDataPack = new LinearArrayModifierDataPack();
                    else if (modifier is RadialArrayModifier) modifierDataPack = new RadialArrayModifierDataPack();
                    else
                    {
                        // An unknown modifier is logged and skipped, which leaves slot i of the
                        // array null because the array was sized to the full count.
                        UMLogger.Error($"Undefined modifier in {modelerMesh.name}. 'DataPackV1.CyneZaEditableMeshDataPack'");
                        continue;
                    }

                    modifierDataPack.Serialize(modifier);
                    this.modifiers[i] = modifierDataPack;
                }
            }
            else
            {
                // A mesh without a modifier collection is packed as a null array rather than an
                // empty one.
                this.modifiers = null;
            }

            // A null texture paint list yields a zero-length array. Serialize is called on the
            // array element itself, so the struct is filled in place rather than a copy.
            this.texturepaintdata = new TexturePaintDataPack[modelerMesh.texturepaintdata?.Count ?? 0];
            for (var i = 0; i < this.texturepaintdata.Length; ++i)
            {
                this.texturepaintdata[i].Serialize(modelerMesh.texturepaintdata[i]);
            }

            this.materialIndex = modelerMesh.GetCurrentMaterialIndex();
            this.materials = new UnityMaterialObjectLink[modelerMesh.MaterialsList?.Count ?? 0];
            for (int i = 0; i < this.materials.Length; ++i)
            {
                this.materials[i].Serialize(modelerMesh.MaterialsList[i]);
            }
            this.options.Serialize(modelerMesh.localOptions);
            this.hotspotObjectLink.Serialize(modelerMesh.HotspotObject);
        }

        public void Deserialize(ref CyneZaEditableMesh modelerMesh)
        {
            this.sourceMesh.Deserialize(modelerMesh.SourceMesh);

            if (modelerMesh.Modifiers != null)
            {
                // The stack is only rebuilt when the target mesh already has a modifier
                // collection; it is cleared and reinitialized for this mesh before any insert.
                modelerMesh.Modifiers.Clear();
                modelerMesh.Modifiers.Initialize(modelerMesh);
                // When the pack's modifiers array is null, i < null evaluates to false, so no
                // modifiers are inserted.
                for (var i = 0; i < this.modifiers?.Length; ++i)
                {
                    // Each modifier is created at index i from the pack's ModifierType and then
                    // filled from that pack, so the stack order matches the stored order.
                    // CurrentIndex is set only after all inserts.
                    OperatorModifier modifier = (OperatorModifier) modelerMesh.Modifiers.DeserializeInsertModifier(modelerMesh, i, this.modifiers[i].ModifierType);
                    this.modifiers[i].Deserialize(modifier);
                }
                modelerMesh.Modifiers.CurrentIndex = this.modifiersCurrentIndex;
            }

            // The selection is reset before the list is rebuilt; Clear and Add go through the
            // Collection<Material> view of Materials.
            modelerMesh.Materials.CurrentIndex = -1;
            ((Collection<Material>)modelerMesh.Materials).Clear();
            for (var i = 0; i < this.materials.Length; ++i)
            {
                this.materials[i].Deserialize(out var material);
                ((Collection<Material>)modelerMesh.Materials).Add(material);
            }
            // A stored index out of range falls back to -1; for example, materialIndex 3 with two
            // materials gives -1.
            if(0 <= this.materialIndex && this.materialIndex < this.materials.Length)
            {
                modelerMesh.Materials.CurrentIndex = this.materialIndex;
            }
            else
            {
                modelerMesh.Materials.CurrentIndex = -1;
            }

            modelerMesh.texturepaintdata.Clear();
            for (var i = 0; i < this.texturepaintdata?.Length; i++)
            {
                this.texturepaintdata[i].Deserialize(out var texturepaintdata);
                // Each restored layer is relinked to this mesh before it is added; a null layer is
                // still added.
                texturepaintdata?.UpdateLinkSync(modelerMesh);
                modelerMesh.texturepaintdata.Add(texturepaintdata);
            }
            this.options.Deserialize(ref modelerMesh.localOptions);
            this.hotspotObjectLink.Deserialize(out modelerMesh.hotspotObject);
            // These two assignments read localOptions and hotspotObject, so they must follow the
            // two Deserialize calls above them.
            modelerMesh.GetEdMesh().autoHotspotUVChannel = modelerMesh.localOptions.AutoHotspotChannel;
            modelerMesh.GetEdMesh().autoHotspot = modelerMesh.hotspotObject;
        }
    }
}

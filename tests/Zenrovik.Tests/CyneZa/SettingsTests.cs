/*
 * The settings classes as the editor bootstrap sets them up: a property context over each
 * [UMSettings] class puts every setting to its default, colours read from their HTML text; and
 * white-box mode sets the settings that follow it.
 */
using UnityEngine;
using Xunit;
using Zenrovik.CyneZa.Editor;
using Zenrovik.CyneZa.Runtime;

namespace Zenrovik.Tests.CyneZa
{
    public class SettingsTests : ModelerEditor
    {
        [Fact]
        public void BootstrapPutsSettingsToTheirDefaults()
        {
            CyneZaEditorBootstrap.Release();
            PaintBrushSettings.Size = 200;
            CyneZaEditorBootstrap.Initialize();

            Assert.Equal((81, 1f), (PaintBrushSettings.Size, PaintBrushSettings.MaxOpacity));
            Assert.Equal(Vector2.one, MaterialSettings.MaterialTiling);
            Assert.Equal(new Color32(0x99, 0x99, 0x99, 0xFF), (Color32)MaterialSettings.MaterialColor);
        }

        [Fact]
        public void WhiteBoxModeSwitchesItsDependants()
        {
            EditableMeshSettings.WhiteBoxMode = true;
            Assert.Equal((true, true, false, true), (EditableMeshSettings.AutoGenerateMeshCollider, EditableMeshSettings.CreateAsStaticObject, EditableMeshSettings.AutoUnwrapShape, LightmapSettings.AutoGenerateLightmapUV));

            EditableMeshSettings.WhiteBoxMode = false;
            Assert.Equal((false, false, true, false), (EditableMeshSettings.AutoGenerateMeshCollider, EditableMeshSettings.CreateAsStaticObject, EditableMeshSettings.AutoUnwrapShape, LightmapSettings.AutoGenerateLightmapUV));
        }
    }
}

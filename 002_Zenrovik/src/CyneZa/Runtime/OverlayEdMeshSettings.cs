/*
 * Holds the static display settings for the mesh overlay drawn in the scene view: vertex size,
 * element colors and wireframe thickness. Every setter passes its backing field to one shared
 * PropertiesObject through SetField, along with the property's name. That object's change
 * notifications are forwarded to this class's static PropertyChanged event. Until a setter runs,
 * getters return the backing field's initial value.
 */
using System.ComponentModel;
using Zenrovik.UModeler.Models;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [UMPropertyGroup("CyneZa", Category = "Modeling")]
    [UMSettings]
    [Priority(20)]
    public static class OverlayEdMeshSettings
    {
        /// <summary>
        /// Assigned in the static constructor, which runs before any member of this class is first
        /// used, so setters can always reach it.
        /// </summary>
        private static readonly Zenrovik.UModeler.Models.PropertiesObject obj;

        private static float vertexOverlaySize = 8f;
        /// <summary>
        /// The value is bounded by ValidationRange to 0 through 50.
        /// </summary>
        [UMProperty(DisplayName = "Vertex Size", DefaultValue = 4f, OtherKey = "CyneZa.Ed Mesh.VertexOverlaySize")]
        [ValidationRange(0.0f, 50f)]
        [AffectsSceneView]
        public static float VertexOverlaySize
        {
            get { return vertexOverlaySize; }
            set { obj.SetField(ref vertexOverlaySize, value, "VertexOverlaySize"); }
        }

        private static Color vertexColor = new Color32(31, 31, 31, 255);
        [UMProperty(DefaultValue = "#1F1F1FFF", OtherKey = "CyneZa.Ed Mesh.VertexColor")]
        [AffectsSceneView]
        public static Color VertexColor
        {
            get { return vertexColor; }
            set { obj.SetField(ref vertexColor, value, "VertexColor"); }
        }

        private static Color edgeColor = new Color32(82, 82, 82, 107);
        [UMProperty(DefaultValue = "#5252526B", OtherKey = "CyneZa.Ed Mesh.EdgeColor")]
        [AffectsSceneView]
        public static Color EdgeColor
        {
            get { return edgeColor; }
            set { obj.SetField(ref edgeColor, value, "EdgeColor"); }
        }

        private static Color selectedColor = new Color32(227, 246, 242, 255);
        [UMProperty(DefaultValue = "#00FF10E6", OtherKey = "CyneZa.Ed Mesh.SelectedColor")]
        [AffectsSceneView]
        public static Color SelectedColor
        {
            get { return selectedColor; }
            set { obj.SetField(ref selectedColor, value, "SelectedColor"); }
        }

        private static Color highlightColor = new Color32(227, 201, 200, 128);
        [UMProperty(DefaultValue = "#F6000080", OtherKey = "CyneZa.Ed Mesh.HighlightColor")]
        [AffectsSceneView]
        public static Color HighlightColor
        {
            get { return highlightColor; }
            set { obj.SetField(ref highlightColor, value, "HighlightColor"); }
        }

        private static Color seamColor = new Color32(255, 128, 0, 255);
        [UMProperty(DefaultValue = "#FF8000FF", OtherKey = "CyneZa.Ed Mesh.SeamColor")]
        [AffectsSceneView]
        public static Color SeamColor
        {
            get { return seamColor; }
            set { obj.SetField(ref seamColor, value, "SeamColor"); }
        }

        private static Color sharpEdgeColor = new Color32(33, 225, 196, 255);
        [UMProperty(DefaultValue = "#21E1C4", OtherKey = "CyneZa.Ed Mesh.SharpEdgeColor")]
        [AffectsSceneView]
        public static Color SharpEdgeColor
        {
            get { return sharpEdgeColor; }
            set { obj.SetField(ref sharpEdgeColor, value, "SharpEdgeColor"); }
        }

        private static Color deformBrushColor = new Color32(0, 0, 255, 255);
        [UMProperty(DefaultValue = "#0000ff", OtherKey = "CyneZa.Ed Mesh.DeformBrushColor")]
        [AffectsSceneView]
        public static Color DeformBrushColor
        {
            get { return deformBrushColor; }
            set { obj.SetField(ref deformBrushColor, value, "DeformBrushColor"); }
        }

        private static float wireframeThick = 0.8f;
        [UMProperty(DefaultValue = 1f, OtherKey = "CyneZa.Ed Mesh.WireframeThick")]
        [ValidationRange(0.0f, 5f)]
        [AffectsSceneView]
        public static float WireframeThick
        {
            get { return wireframeThick; }
            set { obj.SetField(ref wireframeThick, value, "WireframeThick"); }
        }

        private static float selectedWireframeThick = 2f;
        [UMProperty(DefaultValue = 1.5f, OtherKey = "CyneZa.Ed Mesh.SelectedWireframeThick")]
        [ValidationRange(0.0f, 5f)]
        [AffectsSceneView]
        [DependencyPropertyAttribute("WireframeThick")]
        public static float SelectedWireframeThick
        {
            // The getter never returns less than WireframeThick, but the stored value is left as
            // it was. For example, with a stored 0.5 and a WireframeThick of 0.8, the getter
            // returns 0.8.
            get { return selectedWireframeThick < wireframeThick ? wireframeThick : selectedWireframeThick; }
            set { obj.SetField(ref selectedWireframeThick, value, "SelectedWireframeThick"); }
        }

        /// <summary>
        /// Both soft selection colors are fixed. They have no backing field and never raise
        /// PropertyChanged.
        /// </summary>
        public static Color SoftSelectionLowColor { get { return Color.blue; } }

        public static Color SoftSelectionHighColor { get { return Color.red; } }

        public static event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The sender is null because a static class has no instance to pass.
        /// </summary>
        private static void InvokePropertyChangedEvent(string propertyName)
        {
            PropertyChanged?.Invoke(null, new PropertyChangedEventArgs(propertyName));
        }

        static OverlayEdMeshSettings()
        {
            obj = new Zenrovik.UModeler.Models.PropertiesObject(typeof(OverlayEdMeshSettings));
            // Forwards every change reported by the shared object to subscribers of this class's
            // event.
            obj.PropertyChanged += InvokePropertyChangedEvent;
        }
    }

}

/*
 * Lazily finds the shaders and loads the materials used to draw vertices, edges, faces and UV
 * overlays in the editor, plus pipeline-specific preview, X-ray, checkered and backface materials
 * from Resources. Init runs once, probes whether geometry shaders work and loads everything. Each
 * material property passes its cached field to CheckAndLoad, which runs Init if needed and reloads
 * all materials when that field is null. Vertex and edge drawing use geometry-shader variants when
 * supported and plain variants otherwise, while face shaders have a single variant. All state is
 * static and shared by every caller.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Zenrovik.CyneZa.Runtime
{
    public static class EditorMaterials
    {
        #region Base Material
        /// <summary>
        /// Set to true by Init and never cleared here, so the geometry-shader probe and the first
        /// full load happen once.
        /// </summary>
        static bool isInitialized;
        static bool isGeometryShadersSupported;

        /// <summary>
        /// Names are resolved with Shader.Find; the Hidden/ prefix keeps these shaders out of the
        /// material shader menu.
        /// </summary>
        public const string vertexShaderName = "Hidden/CyneZa/DrawVertex";
        public const string vertexGeometryShaderName = "Hidden/CyneZa/DrawVertexGeometry";
        public const string edgeShaderName = "Hidden/CyneZa/DrawEdge";
        public const string edgeGeometryShaderName = "Hidden/CyneZa/DrawEdgeGeometry";
        public const string faceShaderName = "Hidden/CyneZa/DrawFace";

        static Material edgePickerMaterial;
        static Material facePickerMaterial;
        static Material vertexPickerMaterial;

        static Shader vertexShader;
        static Shader edgeShader;
        static Shader faceShader;

        static Material vertexShaderMaterial;
        static Material edgeShaderMaterial;
        static Material faceShaderMaterial;

        /// <summary>
        /// UV-view shaders; edge painting has its own pair of plain and geometry variants.
        /// </summary>
        public const string uvVertexShaderName = "Hidden/CyneZa/DrawUVVertex";
        public const string uvVertexGeometryShaderName = "Hidden/CyneZa/DrawUVVertexGeometry";
        public const string uvEdgeShaderName = "Hidden/CyneZa/DrawUVEdge";
        public const string uvEdgeGeometryShaderName = "Hidden/CyneZa/DrawUVEdgeGeometry";
        public const string uvEdgePaintingShaderName = "Hidden/CyneZa/DrawUVEdgePainting";
        public const string uvEdgeGeometryPaintingShaderName = "Hidden/CyneZa/DrawUVEdgeGeometryPainting";
        public const string uvFaceShaderName = "Hidden/CyneZa/DrawUVFace";

        static Shader uvVertexShader;
        static Shader uvEdgeShader;
        static Shader uvEdgePaintingShader;
        static Shader uvFaceShader;

        static Material uvVertexShaderMaterial;
        static Material uvEdgeShaderMaterial;
        static Material uvEdgePaintingShaderMaterial;
        static Material uvFaceShaderMaterial;
        
        static Material defaultMaterial;
        static Material xRayMaterial;
        static Material checkeredMaterial;
        static Material backfaceMaterial;
        static Material colorSpaceMaterial;
        static Material colorPaintMaterial;
        static Material paintPreviewMaterial;
        static Material paintPreview2Material;


        /// <summary>
        /// The flag is set before loading, so Init does not redo a failed load; CheckAndLoad still
        /// retries through LoadMaterials whenever a requested material is null.
        /// </summary>
        static void Init()
        {
            if(isInitialized)
                return;
            isInitialized = true;

            // Support for every geometry variant is judged from this one edge geometry shader: it
            // must be found and must report isSupported.
            var simpleGeometryShader = Shader.Find(edgeGeometryShaderName);
            isGeometryShadersSupported = simpleGeometryShader != null && simpleGeometryShader.isSupported;

            LoadMaterials();
        }

        /// <summary>
        /// The material arrives by value, so callers read their static field again after this
        /// returns to pick up a reloaded instance.
        /// </summary>
        static void CheckAndLoad(Material material)
        {
            if(!isInitialized)
                Init();

            if(material == null)
                LoadMaterials();
        }

        static void LoadMaterials()
        {
            // The probe in Init fixes this branch, so the vertex, edge, UV vertex, UV edge and UV
            // edge painting shaders all come from the same family.
            if(isGeometryShadersSupported)
            {
                vertexShader = Shader.Find(vertexGeometryShaderName);
                edgeShader = Shader.Find(edgeGeometryShaderName);
                uvVertexShader = Shader.Find(uvVertexGeometryShaderName);
                uvEdgeShader = Shader.Find(uvEdgeGeometryShaderName);
                uvEdgePaintingShader = Shader.Find(uvEdgeGeometryPaintingShaderName);
            }
            else
            {
                vertexShader = Shader.Find(vertexShaderName);
                edgeShader = Shader.Find(edgeShaderName);
                uvVertexShader = Shader.Find(uvVertexShaderName);
                uvEdgeShader = Shader.Find(uvEdgeShaderName);
                uvEdgePaintingShader = Shader.Find(uvEdgePaintingShaderName);
            }
            faceShader = Shader.Find(faceShaderName);
            uvFaceShader = Shader.Find(uvFaceShaderName);

            // Shader-based materials are created only when missing, so a reload keeps existing
            // instances and any properties set on them, while the Resources-loaded materials below
            // are reassigned on every call.
            if(vertexShaderMaterial == null) vertexShaderMaterial = new Material(vertexShader);
            if(edgeShaderMaterial == null) edgeShaderMaterial = new Material(edgeShader);
            if(faceShaderMaterial == null) faceShaderMaterial = new Material(faceShader);

            if(uvVertexShaderMaterial == null) uvVertexShaderMaterial = new Material(uvVertexShader);
            if(uvEdgeShaderMaterial == null) uvEdgeShaderMaterial = new Material(uvEdgeShader);
            if(uvEdgePaintingShaderMaterial == null) uvEdgePaintingShaderMaterial = new Material(uvEdgePaintingShader);
            if(uvFaceShaderMaterial == null) uvFaceShaderMaterial = new Material(uvFaceShader);
            
            defaultMaterial = GetDefaultMaterial();
            xRayMaterial = GetXRayMaterial();
            checkeredMaterial = GetChecekeredMaterial();
            backfaceMaterial = GetBackfaceMaterial();
            // The color space and vertex color materials use one asset for every pipeline.
            colorSpaceMaterial = Resources.Load("Materials/CyneZa_ColorSpace", typeof(Material)) as Material;
            colorPaintMaterial = Resources.Load("Materials/Overlay/CyneZa_VertexColor", typeof(Material)) as Material;
            // Any active render pipeline asset selects the _URP preview assets; only a null
            // pipeline selects the built-in ones.
            paintPreviewMaterial = Resources.Load( GraphicsSettings.currentRenderPipeline != null? "Materials/CyneZa_TexturePaintPreview_URP" : "Materials/CyneZa_TexturePaintPreview", typeof(Material)) as Material;
            paintPreview2Material = Resources.Load( GraphicsSettings.currentRenderPipeline != null? "Materials/CyneZa_TexturePaintPreview2_URP" : "Materials/CyneZa_TexturePaintPreview", typeof(Material)) as Material;
        }
        
        public static bool GeometryShadersSupported
        {
            get
            {
                // Cheap after the first call, since Init returns at once when already initialized.
                Init();
                return isGeometryShadersSupported;
            }
        }
        #endregion

        #region Vertex/Edge/Face Shader Material Properties
        internal static Material FacePickerMaterial
        {
            get
            {
                CheckAndLoad(facePickerMaterial);
                return facePickerMaterial;
            }
        }

        internal static Material VertexPickerMaterial
        {
            get
            {
                CheckAndLoad(vertexPickerMaterial);
                return vertexPickerMaterial;
            }
        }

        internal static Material EdgePickerMaterial
        {
            get
            {
                CheckAndLoad(edgePickerMaterial);
                return edgePickerMaterial;
            }
        }

        public static Material VertexShaderMaterial
        {
            get
            {
                // If the cached material was destroyed or never loaded, Unity's null check is true
                // and the whole set is reloaded before the field is returned.
                CheckAndLoad(vertexShaderMaterial);
                return vertexShaderMaterial;
            }
        }

        public static Material EdgeShaderMaterial
        {
            get
            {
                CheckAndLoad(edgeShaderMaterial);
                return edgeShaderMaterial;
            }
        }

        public static Material FaceShaderMaterial
        {
            get
            {
                CheckAndLoad(faceShaderMaterial);
                return faceShaderMaterial;
            }
        }
        #endregion
        
        #region UV Shader Material Properties
        
        public static Material UVVertexShaderMaterial
        {
            get
            {
                CheckAndLoad(uvVertexShaderMaterial);
                return uvVertexShaderMaterial;
            }
        }

        public static Material UVEdgeShaderMaterial
        {
            get
            {
                CheckAndLoad(uvEdgeShaderMaterial);
                return uvEdgeShaderMaterial;
            }
        }
        
        public static Material UVEdgePaintingShaderMaterial
        {
            get
            {
                CheckAndLoad(uvEdgePaintingShaderMaterial);
                return uvEdgePaintingShaderMaterial;
            }
        }

        public static Material UVFaceShaderMaterial
        {
            get
            {
                CheckAndLoad(uvFaceShaderMaterial);
                return uvFaceShaderMaterial;
            }
        }
        
        #endregion

        #region Built-In Global Material Properties
        public static Material DefaultMaterial
        {
            get
            {
                // Reads MaterialSettings.DefaultMaterial directly, without the lazy loading the
                // other properties use.
                return MaterialSettings.DefaultMaterial;
            }
        }

        public static Material XRayMaterial
        {
            get
            {
                CheckAndLoad(xRayMaterial);
                return xRayMaterial;
            }
        }

        public static Material CheckeredMaterial
        {
            get
            {
                CheckAndLoad(checkeredMaterial);
                return checkeredMaterial;
            }
        }

        public static Material BackfaceMaterial
        {
            get
            {
                CheckAndLoad(backfaceMaterial);
                return backfaceMaterial;
            }
        }
        public static Material ColorSpaceMaterial
        {
            get
            {
                CheckAndLoad(colorSpaceMaterial);
                return colorSpaceMaterial;
            }
        }

        public static Material ColorPaintMaterial
        {
            get
            {
                CheckAndLoad(colorPaintMaterial);
                return colorPaintMaterial;
            }
        }

        public static Material PaintPreviewMaterial
        {
            get
            {
                CheckAndLoad(paintPreviewMaterial);
                return paintPreviewMaterial;
            }
        }
        
        public static Material PaintPreview2Material
        {
            get
            {
                CheckAndLoad(paintPreview2Material);
                return paintPreview2Material;
            }
        }

        

        #endregion
        
        /// <summary>
        /// The pipeline is identified by its asset's type name. Null means the built-in pipeline, a
        /// name containing HDRenderPipelineAsset selects the HDRP asset, and one containing
        /// UniversalRenderPipelineAsset selects URP. Any other pipeline falls back to the built-in
        /// asset. Matching by name needs no compile-time reference to either pipeline package.
        /// </summary>
        static Material GetDefaultMaterial()
        {
            return Resources.Load(
                GraphicsSettings.currentRenderPipeline == null ? "Materials/CyneZa_Gray" :
                GraphicsSettings.currentRenderPipeline.GetType().Name.Contains("HDRenderPipelineAsset") ? "Materials/CyneZa_Gray_HDRP" :
                GraphicsSettings.currentRenderPipeline.GetType().Name.Contains("UniversalRenderPipelineAsset") ? "Materials/CyneZa_Gray_URP" :
                /*Build-In Render Pipeline*/ "Materials/CyneZa_Gray", typeof(Material)) as Material;
        }

        static Material GetXRayMaterial()
        {
            // Loads without a type filter, so the as-cast yields null when the asset at the path
            // is not a Material; the backface loader behaves the same way.
            return Resources.Load(
                GraphicsSettings.currentRenderPipeline == null? "Materials/Overlay/CyneZa_XRay" :
                GraphicsSettings.currentRenderPipeline.GetType().Name.Contains("HDRenderPipelineAsset") ? "Materials/Overlay/CyneZa_XRay_HDRP" :
                GraphicsSettings.currentRenderPipeline.GetType().Name.Contains("UniversalRenderPipelineAsset") ? "Materials/Overlay/CyneZa_XRay_URP" :
                /*Build-In Render Pipeline*/ "Materials/Overlay/CyneZa_XRay" ) as Material;
        }

        static Material GetBackfaceMaterial()
        {
            return Resources.Load(
                GraphicsSettings.currentRenderPipeline == null? "Materials/Overlay/CyneZa_Backface" :
                GraphicsSettings.currentRenderPipeline.GetType().Name.Contains("HDRenderPipelineAsset") ?  "Materials/Overlay/CyneZa_Backface" :
                GraphicsSettings.currentRenderPipeline.GetType().Name.Contains("UniversalRenderPipelineAsset") ? "Materials/Overlay/CyneZa_Backface_URP" :
                /*Build-In Render Pipeline*/ "Materials/Overlay/CyneZa_Backface") as Material;
        }

        static Material GetChecekeredMaterial()
        {
            // Uses the same pipeline choice as GetDefaultMaterial, with separate HDRP and URP
            // checkered variants.
            return Resources.Load(
                GraphicsSettings.currentRenderPipeline == null? "Materials/Overlay/CyneZa_Checkered" :
                GraphicsSettings.currentRenderPipeline.GetType().Name.Contains("HDRenderPipelineAsset") ?  "Materials/Overlay/CyneZa_Checkered_HDRP" :
                GraphicsSettings.currentRenderPipeline.GetType().Name.Contains("UniversalRenderPipelineAsset") ? "Materials/Overlay/CyneZa_Checkered_URP" :
                /*Build-In Render Pipeline*/ "Materials/Overlay/CyneZa_Checkered" ,typeof(Material)) as Material;
        }



    }
}

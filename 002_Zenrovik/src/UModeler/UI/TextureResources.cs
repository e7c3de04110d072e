/*
 * Loads and caches editor textures. Built-in icons come through the GetIcon delegate, with
 * dark-theme variants tried first. Resource icons are looked up by theme folder and "@2x" suffix,
 * and a fallback icon is used when the path fails. It also makes one-pixel solid-colour textures
 * and GUIStyles, plus grayscale copies. Every cache is a static dictionary, and none of the code
 * here ever removes an entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zenrovik.UModeler.Models;
using Zenrovik.UModeler.UI.Data;
using UnityEngine;

namespace Zenrovik.UModeler.UI
{
    public static class TextureResources
    {
        /// <summary>
        /// In a dark theme, a name without the "d_" prefix is first tried as "d_"+name. For
        /// example, "Refresh" tries "d_Refresh" and then "Refresh".
        /// </summary>
        public static Texture2D LoadBuiltInIconHigh(string name)
        {
            if (RenderTheme.IsDark)
            {
                if (name.StartsWith("d_") == false)
                {
                    var icon = LoadIcon("d_" + name, true);
                    if (!(icon is null))
                    {
                        return icon;
                    }
                }
            }
            return LoadIcon(name, true);
        }

        public static Texture2D LoadBuiltInIconLow(string name)
        {
            if (RenderTheme.IsDark)
            {
                if (name.StartsWith("d_") == false)
                {
                    var icon = LoadIcon("d_" + name, false);
                    if (!(icon is null))
                    {
                        return icon;
                    }
                }
            }
            return LoadIcon(name, false);
        }

        private static Texture2D LoadIcon(string name, bool isHigh)
        {
            // Returns null when no GetIcon delegate is set, or when the delegate returns a Texture
            // that is not a Texture2D.
            return GetIcon?.Invoke(name, isHigh) as Texture2D;
        }

        internal static Func<string, bool, Texture> GetIcon { get; set; }

        internal static Func<UnityEngine.Object, string> GetAssetPath { get; set; }

        /// <summary>
        /// Transparent is seeded with null, so Load(Colors.Transparent) returns null, and its
        /// GUIStyle has no background texture.
        /// </summary>
        private static readonly Dictionary<Zenrovik.UModeler.UI.Data.Color, Texture2D> textureByColor = new Dictionary<Zenrovik.UModeler.UI.Data.Color, Texture2D>()
        {
            { Colors.Transparent, null }
        };

        private static readonly Dictionary<Zenrovik.UModeler.UI.Data.Color, GUIStyle> styleByColor = new Dictionary<Zenrovik.UModeler.UI.Data.Color, GUIStyle>();

        private static readonly Dictionary<string, Texture2D> textureByPath = new Dictionary<string, Texture2D>();

        private static readonly Dictionary<string, Texture2D> grayscaleByTexture = new Dictionary<string, Texture2D>();

        /// <summary>
        /// A texture that is not readable is returned unchanged, after a warning naming its asset
        /// path when GetAssetPath supplies one. Otherwise each texture and scale pair is converted
        /// once and then served from the cache.
        /// </summary>
        public static Texture2D GetGrayscale(Texture2D texture, float scale)
        {
            if (texture.isReadable == false)
            {
                var assetPath = string.Format("{0}", texture);

                if (GetAssetPath != null)
                {
                    var temp = GetAssetPath(texture);
                    if (temp != string.Empty)
                    {
                        assetPath = temp;
                    }
                }
                Debug.LogWarning(string.Format("Texture '{0}' 's property '{1}' has a value of '{2}', so it cannot be converted to a grayscale texture.",
                                                                    assetPath,
                                                                    "isReadable", false), texture);
                return texture;
            }

            // The key joins the texture's hash code with the scale, so one texture at scales 1 and
            // 0.5 gets two separate cached copies.
            var key = string.Format("{0}+{1}", texture.GetHashCode(), scale);

            if (grayscaleByTexture.ContainsKey(key) == false)
            {
                grayscaleByTexture.Add(key, ConvertToGrayscale(texture, scale));
            }
            return grayscaleByTexture[key];
        }

        public static GUIStyle GetStyleByColor(Zenrovik.UModeler.UI.Data.Color color)
        {
            if (styleByColor.ContainsKey(color) == false)
            {
                var texture2d = Load(color);
                var style = new GUIStyle()
                {
                    normal = new GUIStyleState()
                    {
                        background = texture2d
                    }
                };
                styleByColor.Add(color, style);
            }
            return styleByColor[color];
        }

        public static Texture2D Load(Zenrovik.UModeler.UI.Data.Color color)
        {
            if (textureByColor.ContainsKey(color) == false)
            {
                // A 1×1 texture holding the colour, which GUI code can stretch as a flat
                // background. DontSave keeps it out of saved scenes and assets.
                var texture2d = new Texture2D(1, 1);
                texture2d.SetPixel(0, 0, (UnityEngine.Color)color);
                texture2d.Apply();
                texture2d.hideFlags = HideFlags.DontSave;
                textureByColor.Add(color, texture2d);
            }

            return textureByColor[color];
        }

        /// <summary>
        /// For a non-Dark theme, the theme-suffixed folder is tried first. For example, "Icons/Add"
        /// in theme "Light" tries "Icons@Light/Add" and then "Icons/Add". In the Dark theme only
        /// the plain path is tried. Returns null when nothing loads.
        /// </summary>
        public static Texture2D LoadLow(string path)
        {
            var directory = Path.GetDirectoryName(path).Replace("\\", "/");
            var fileName = Path.GetFileName(path);
            var theme = RenderTheme.Theme == "Dark" ? string.Empty : "@" + RenderTheme.Theme;
            var texture2d = LoadResource(directory + theme + "/" + fileName);
            if (texture2d == null)
            {
                if (RenderTheme.Theme != "Dark")
                {
                    texture2d = LoadResource(directory + "/" + fileName);
                }
            }
            return texture2d;
        }

        public static string FallbackPath => "Zenrovik/None";

        public static Texture2D LoadHigh(string path)
        {
            var directory = Path.GetDirectoryName(path).Replace("\\", "/");
            var fileName = Path.GetFileName(path);
            var theme = RenderTheme.Theme == "Dark" ? string.Empty : "@" + RenderTheme.Theme;
            var texture2d = LoadResource(directory + theme + "/" + fileName + "@2x");
            if (texture2d == null)
            {
                if (RenderTheme.Theme != "Dark")
                {
                    texture2d = LoadResource(directory + "/" + fileName + "@2x");
                }
            }
            return texture2d;
        }

        private static Texture2D LoadResource(string path)
        {
            // Null results are cached too, so a missing resource is requested only once per path.
            if (textureByPath.ContainsKey(path) == false)
            {
                var texture2d = ResourceUtility.Load(path, typeof(Texture2D)) as Texture2D;
                textureByPath.Add(path, texture2d);
            }
            return textureByPath[path];
        }

        private static Texture2D ConvertToGrayscale(Texture2D texture, float scale)
        {
            if (texture == null)
            {
                throw new ArgumentNullException("texture");
            }

            if (texture.isReadable == false)
            {
                throw new ArgumentException(string.Format("Texture '{0}' 's property '{1}' has a value of '{2}', so it cannot be converted to a grayscale texture.",
                                                                    texture,
                                                                    "isReadable", false));
            }

            // GetPixels is row-major, so index y*width+x matches the (x, y) that SetPixel writes.
            var temp_pixels = texture.GetPixels();

            var temp_texture = new Texture2D(texture.width, texture.height, TextureFormat.ARGB32, false);

            for (var y = 0; y < texture.height; ++y)
            {
                for (var x = 0; x < texture.width; ++x)
                {
                    var index = y * texture.width + x;
                    // Luminance is scaled and alpha is kept. For example, grayscale 0.8 with scale
                    // 0.5 gives RGB 0.4 at the original alpha.
                    var value = temp_pixels[index].grayscale * scale;
                    var pixel = new UnityEngine.Color(value, value, value, temp_pixels[index].a);
                    temp_texture.SetPixel(x, y, pixel);
                }
            }

            temp_texture.hideFlags |= HideFlags.DontSave;
            // Apply uploads the pixels set above. Without it the new texture would not show them.
            temp_texture.Apply();
            return temp_texture;
        }

        public static Texture2D LoadTexture(Type type, string text)
        {
            if (string.IsNullOrEmpty(text) == false)
            {
                // IconPath converts to a string here. When text is empty, the path is built from
                // the type alone.
                text = new IconPath(type, text);
            }
            else
            {
                text = new IconPath(type);
            }

            if (text != string.Empty)
            {
                // A path with the "unity" scheme is treated as a built-in icon name; Substring(1)
                // drops the leading slash of the local path. Any other non-empty path goes through
                // the resource lookup with fallback.
                if (Uri.TryCreate(text, UriKind.Absolute, out var result) && result.Scheme == "unity")
                {
                    return LoadBuiltInIcon(result.LocalPath.Substring(1), out var _);
                }
                else
                {
                    return Load(text, out var _);
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// When PixelsPerPoint is above 1, the high-resolution icon is tried first and its size is
        /// halved. For example, a 64×64 texture reports 32×32. Otherwise, or when that attempt
        /// fails, the normal icon is used at its pixel size. Returns null with Size.Empty when
        /// neither loads.
        /// </summary>
        public static Texture2D LoadBuiltInIcon(string name, out Size size)
        {
            if (Application.Current.PixelsPerPoint > 1)
            {
                var highTexture = LoadBuiltInIconHigh(name);
                if (!(highTexture is null))
                {
                    size = new Size(highTexture.width, highTexture.height) * 0.5f;
                    return highTexture;
                }
            }

            var lowTexture = LoadBuiltInIconLow(name);
            if (!(lowTexture is null))
            {
                size = new Size(lowTexture.width, lowTexture.height);
                return lowTexture;
            }
            else
            {
                size = Size.Empty;
                return null;
            }
        }

        /// <summary>
        /// Tries up to four textures in this order: the high-resolution path, the normal path, the
        /// high-resolution FallbackPath, and the normal FallbackPath. The high-resolution attempts
        /// happen only when PixelsPerPoint is above 1. It returns null and logs an error only when
        /// the fallback is missing as well.
        /// </summary>
        private static Texture2D Load(string path, out Size size)
        {
            if (Application.Current.PixelsPerPoint > 1)
            {
                var highTexture = LoadHigh(path);
                if (!(highTexture is null))
                {
                    size = new Size(highTexture.width, highTexture.height) * 0.5f;
                    return highTexture;
                }
            }

            var lowTexture = LoadLow(path);
            if (!(lowTexture is null))
            {
                size = new Size(lowTexture.width, lowTexture.height);
                return lowTexture;
            }

            if (Application.Current.PixelsPerPoint > 1)
            {
                var temp = LoadHigh(FallbackPath);
                if (!(temp is null))
                {
                    size = new Size(temp.width, temp.height) * 0.5f;
                    return temp;
                }
            }

            var texture = LoadLow(FallbackPath);
            if (!(texture is null))
            {
                size = new Size(texture.width, texture.height);
                return texture;
            }
            else
            {
                Debug.LogError("FallbackPath' " + FallbackPath + "' does not exist.");
                size = Size.Empty;
                return null;
            }
        }
    }
}

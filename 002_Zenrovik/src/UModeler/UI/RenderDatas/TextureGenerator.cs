/*
 * Builds and caches square Unity textures that show a bordered, optionally rounded rectangle. The
 * public Invoke overloads turn brushes into colours, clamp negative sides to zero, and work out a
 * border margin for each side and the texture size. They then scale everything and hand off to the
 * private Invoke, which looks the result up by a string key. On a miss it clears a new texture,
 * draws four corner arcs and four edges through the shared TextureGraphics, and flood-fills the
 * inside from the centre using the mask the drawing left. The graphics object and the cache are
 * static and shared by every call.
 */
using System;
using System.Collections.Generic;
using Zenrovik.UModeler.UI.Data;
using UnityEngine;
using Color = Zenrovik.UModeler.UI.Data.Color;
using Rect = Zenrovik.UModeler.UI.Data.Rect;

namespace Zenrovik.UModeler.UI.RenderDatas {
    public static class TextureGenerator {
        /// <summary>
        /// When false, every call builds a new texture, but a result is still stored the first time
        /// its key is seen.
        /// </summary>
        public static bool UseCache {
            get;
            set;
        } = true;
        private static readonly TextureGraphics graphics = new TextureGraphics();
        /// <summary>
        /// Keyed by GenerateKey's text; nothing here removes entries.
        /// </summary>
        private static readonly Dictionary<string, (Texture2D Texture, Thickness TextureBorder)> textureByKey = new Dictionary<string, (Texture2D, Thickness)>();

        /// <summary>
        /// Limits plotting to one rectangle, or, with Invert, to everything outside it; the third
        /// Test argument is ignored.
        /// </summary>
        private class RectangleMask : ITextureDrawingMask {
            public RectangleMask(Rect region) {
                this.Region = region;
            }
            public Rect Region { get; set; }
            public bool Invert { get; set; }
            bool ITextureDrawingMask.Test(double x, double y, double? a) {
                if (this.Invert) {
                    return !this.Region.Contains(new Point((float)x, (float)y));
                }
                return this.Region.Contains(new Point((float)x, (float)y));
            }
        }



        public static (Texture2D Texture, Thickness TextureBorder) Invoke(Thickness borderThickness, Thickness cornerRadius, Brush borderBrush, Brush background, float scale) {
            Color backgroundColor = RenderDataUtility.GetColor(background);
            Color borderColor = RenderDataUtility.GetColor(borderBrush);
            return Invoke(borderThickness, cornerRadius, borderColor, backgroundColor, scale);
        }

        /// <summary>
        /// For cornerRadius the Thickness sides stand for corners, as the corner renderers read
        /// them: Left is top-left, Top is top-right, Right is bottom-right and Bottom is
        /// bottom-left.
        /// </summary>
        public static (Texture2D Texture, Thickness TextureBorder) Invoke(Thickness borderThickness, Thickness cornerRadius, Color borderColor, Color backgroundColor, float scale) {
            Thickness border = CorrectThickness(borderThickness);
            Thickness radius = CorrectThickness(cornerRadius);

            // Each side's margin is the largest corner radius or border pair at that side's two
            // corners, plus one; with border 2 and radius 3 everywhere, each side is max(max(3,
            // 4), max(3, 4)) + 1 = 5.
            var textureBorder = new Thickness(
                Math.Max(Math.Max(radius.Left, border.Left + border.Top), Math.Max(radius.Bottom, border.Bottom + border.Left)) + 1,
                Math.Max(Math.Max(radius.Top, border.Top + border.Right), Math.Max(radius.Left, border.Left + border.Top)) + 1,
                Math.Max(Math.Max(radius.Right, border.Right + border.Bottom), Math.Max(radius.Top, border.Top + border.Right)) + 1,
                Math.Max(Math.Max(radius.Bottom, border.Bottom + border.Left), Math.Max(radius.Right, border.Right + border.Bottom)) + 1
            );

            // The square's side is the larger of the horizontal and vertical margin totals, taken
            // before scaling.
            var textureLength = (int)Math.Max(textureBorder.Horizontal, textureBorder.Vertical);
            // The length and every thickness are multiplied by scale, and the length is truncated
            // to whole pixels after scaling.
            return Invoke((int)(textureLength * scale), textureBorder * scale, borderThickness * scale, cornerRadius * scale, borderColor, backgroundColor, scale);
        }

        /// <summary>
        /// Negative sides become zero so the margin maths starts from non-negative values.
        /// </summary>
        private static Thickness CorrectThickness(Thickness thickness) {
            return new Thickness(
                Math.Max(thickness.Left, 0),
                Math.Max(thickness.Top, 0),
                Math.Max(thickness.Right, 0),
                Math.Max(thickness.Bottom, 0)
            );
        }

        /// <summary>
        /// Draws on a cache miss, or whenever the cache is off; otherwise it returns the stored
        /// texture and margin for the key.
        /// </summary>
        private static (Texture2D Texture, Thickness TextureBorder) Invoke(int textureLength, Thickness textureBorder, Thickness borderThickness, Thickness cornerRadius, Color borderColor, Color backgroundColor, float scale) {
            string key = GenerateKey(textureLength, textureBorder, borderThickness, cornerRadius, borderColor, backgroundColor, scale);

            if (textureByKey.ContainsKey(key) == false || UseCache == false) {
                Texture2D texture = new Texture2D(textureLength, textureLength);
                // With no border only a flat fill is made, so corner radii do not round the
                // texture.
                if (borderThickness == Thickness.Empty) {
                    texture.Clear(backgroundColor);
                }
                else {
                    // Starts transparent, so everything outside the border, including the rounded
                    // corners, stays clear unless the fill reaches it.
                    texture.Clear(UnityEngine.Color.clear);
                    // The shared graphics object is pointed at this texture and colour,
                    // overwriting whatever an earlier call left there.
                    graphics.Texture = texture;
                    graphics.Color = borderColor;
                    RenderBorder(graphics, textureLength, borderThickness, cornerRadius, scale);

                    // A fully transparent background skips the fill and leaves the inside clear.
                    if (backgroundColor.A != 0) {
                        // The fill starts at the centre pixel and is bounded by the mask the
                        // border drawing filled in.
                        FloodFill(texture, textureLength / 2, textureLength / 2, backgroundColor, graphics.MaskData, true);
                    }
                }

                // Point filtering keeps hard pixel edges when the texture is stretched.
                texture.filterMode = FilterMode.Point;
                // Apply uploads the SetPixel changes from clearing, drawing and filling to the
                // GPU.
                texture.Apply();
                // An existing key is kept, so with the cache off the stored entry stays the first
                // texture built for it.
                if (textureByKey.ContainsKey(key) == false)
                    textureByKey.Add(key, (texture, textureBorder));

                // The texture is kept across scene loads and out of saved assets, because the
                // cache can hand it out again later.
                texture.hideFlags = HideFlags.DontSave;
                UnityEngine.Object.DontDestroyOnLoad(texture);

                // With the cache off, the new texture is returned directly instead of the stored
                // one.
                if (UseCache == false)
                    return (texture, textureBorder);
            }
            return textureByKey[key];
        }

        /// <summary>
        /// Keys compare as text, so two inputs count as equal whenever their string forms match.
        /// </summary>
        private static string GenerateKey(int textureLength, Thickness textureBorder, Thickness borderThickness, Thickness cornerRadius, Color borderColor, Color backgroundColor, float scale) {
            return $"{textureLength}, {textureBorder}, {borderThickness}, {cornerRadius}, {borderColor}, {backgroundColor}, {scale}";
        }

        /// <summary>
        /// The ellipse spans a square of twice the radius from the origin, and the mask keeps only
        /// its quarter nearest the origin. The radius grows by each adjoining border width beyond
        /// one scaled pixel; with scale 1, cornerRadius.Left 4 and borders of 2, radius = 4 + 1 + 1
        /// = 6.
        /// </summary>
        private static void RenderCornerCornerLeftTop(TextureGraphics graphics, int textureLength, Thickness thickness, Thickness cornerRadius, float scale) {
            float radius = cornerRadius.Left + Math.Max(thickness.Left - scale, 0) + Math.Max(thickness.Top - scale, 0);
            Point a = new Point(0, 0);
            Point b = new Point(a.X + radius * 2, a.Y + radius * 2);
            var mask = new RectangleMask(new Rect(a.X, a.Y, radius, radius));
            graphics.SetMask(mask);
            graphics.PlotEllipseRectWidth2(a.X, a.Y, b.X, b.Y, thickness.Left, thickness.Top);
        }

        /// <summary>
        /// The bounding square ends on the last pixel column, and the mask keeps the quarter from
        /// textureLength - radius outward.
        /// </summary>
        private static void RenderCornerCornerTopRigth(TextureGraphics graphics, int textureLength, Thickness thickness, Thickness cornerRadius, float scale) {
            float radius = cornerRadius.Top + Math.Max(thickness.Top - scale, 0) + Math.Max(thickness.Right - scale, 0);
            float diameter = radius * 2;
            Point a = new Point(textureLength - (diameter + 1), 0);
            Point b = new Point(a.X + diameter, a.Y + diameter);
            var mask = new RectangleMask(new Rect(textureLength - radius, a.Y, radius, radius));
            graphics.SetMask(mask);
            graphics.PlotEllipseRectWidth2(a.X, a.Y, b.X, b.Y, thickness.Right + 0, thickness.Top);
        }

        /// <summary>
        /// Placed like the top-right arc, but also ending on the last pixel row.
        /// </summary>
        private static void RenderCornerBorderRightBottom(TextureGraphics graphics, int textureLength, Thickness thickness, Thickness cornerRadius, float scale) {
            float radius = cornerRadius.Right + Math.Max(thickness.Right - scale, 0) + Math.Max(thickness.Bottom - scale, 0);
            float diameter = radius * 2;
            Point a = new Point(textureLength - (diameter + 1), textureLength - (diameter + 1));
            Point b = new Point(a.X + diameter, a.Y + diameter);
            var mask = new RectangleMask(new Rect(textureLength - radius, textureLength - radius, radius, radius));
            graphics.SetMask(mask);
            graphics.PlotEllipseRectWidth2(a.X, a.Y, b.X, b.Y, thickness.Right, thickness.Bottom);
        }

        /// <summary>
        /// Anchored at x 0, with the bounding square ending on the last pixel row.
        /// </summary>
        private static void RenderCornerBorderBottomLeft(TextureGraphics graphics, int textureLength, Thickness thickness, Thickness cornerRadius, float scale) {
            float radius = cornerRadius.Bottom + Math.Max(thickness.Bottom - scale, 0) + Math.Max(thickness.Left - scale, 0);
            float diameter = radius * 2;
            Point a = new Point(0, textureLength - (diameter + 1));
            Point b = new Point(a.X + diameter, a.Y + diameter);
            var mask = new RectangleMask(new Rect(a.X, textureLength - radius, radius, radius));
            graphics.SetMask(mask);
            graphics.PlotEllipseRectWidth2(a.X, a.Y, b.X, b.Y, thickness.Left, thickness.Bottom);
        }

        /// <summary>
        /// Draws thickness.Left vertical lines from x 0, from the top-left corner radius down to
        /// just before the bottom-left corner's span; clearing the mask keeps a corner's mask from
        /// clipping them.
        /// </summary>
        private static void RenderBorderLeft(TextureGraphics graphics, int textureLength, Thickness thickness, Thickness cornerRadius, float scale) {
            float radius = cornerRadius.Left + Math.Max(thickness.Left - scale, 0) + Math.Max(thickness.Top - scale, 0);
            Point a = new Point(0, radius);
            Point b = new Point(0, textureLength - ((cornerRadius.Bottom + Math.Max(thickness.Bottom - scale, 0) + Math.Max(thickness.Left - scale, 0)) + 1));
            graphics.SetMask(null);
            for (int index = 0; index < thickness.Left; index++) {
                graphics.PlotLine(a.X + index, a.Y, b.X + index, b.Y);
            }
        }

        private static void RenderBorderTop(TextureGraphics graphics, int textureLength, Thickness thickness, Thickness cornerRadius, float scale) {
            float radius = cornerRadius.Left + Math.Max(thickness.Left - scale, 0) + Math.Max(thickness.Top - scale, 0);
            Point a = new Point(radius, 0);
            Point b = new Point(textureLength - ((cornerRadius.Top + Math.Max(thickness.Top - scale, 0) + Math.Max(thickness.Right - scale, 0)) + 1), 0);
            graphics.SetMask(null);
            for (int index = 0; index < thickness.Top; index++) {
                graphics.PlotLine(a.X, a.Y + index, b.X, b.Y + index);
            }
        }

        private static void RenderBorderRight(TextureGraphics graphics, int textureLength, Thickness thickness, Thickness cornerRadius, float scale) {
            float radius = cornerRadius.Top + Math.Max(thickness.Top - scale, 0) + Math.Max(thickness.Right - scale, 0);
            // The right edge starts thickness.Right pixels in from the right side and steps
            // outward.
            Point a = new Point(textureLength - thickness.Right, radius);
            Point b = new Point(textureLength - thickness.Right, textureLength - ((cornerRadius.Right + Math.Max(thickness.Right - scale, 0) + Math.Max(thickness.Bottom - scale, 0)) + 1));
            graphics.SetMask(null);
            for (int index = 0; index < thickness.Right; index++) {
                graphics.PlotLine(a.X + index, a.Y, b.X + index, b.Y);
            }
        }

        private static void RenderBorderBottom(TextureGraphics graphics, int textureLength, Thickness thickness, Thickness cornerRadius, float scale) {
            // Starts after the bottom-left corner's radius and stops before the bottom-right
            // corner's.
            float radius = cornerRadius.Bottom + Math.Max(thickness.Left - scale, 0) + Math.Max(thickness.Bottom - scale, 0);
            Point a = new Point(radius, textureLength - thickness.Bottom);
            Point b = new Point(textureLength - ((cornerRadius.Right + Math.Max(thickness.Right - scale, 0) + Math.Max(thickness.Bottom - scale, 0)) + 1), textureLength - thickness.Bottom);
            graphics.SetMask(null);
            for (int index = 0; index < thickness.Bottom; index++) {
                graphics.PlotLine(a.X, a.Y + index, b.X, b.Y + index);
            }
        }

        /// <summary>
        /// Corners are drawn first, then straight edges; each step sets or clears the mask itself,
        /// so no mask carries over into the next step.
        /// </summary>
        private static void RenderBorder(TextureGraphics graphics, int textureLength, Thickness thickness, Thickness cornerRadius, float scale) {
            RenderCornerCornerLeftTop(graphics, textureLength, thickness, cornerRadius, scale);
            RenderCornerCornerTopRigth(graphics, textureLength, thickness, cornerRadius, scale);
            RenderCornerBorderRightBottom(graphics, textureLength, thickness, cornerRadius, scale);
            RenderCornerBorderBottomLeft(graphics, textureLength, thickness, cornerRadius, scale);

            RenderBorderLeft(graphics, textureLength, thickness, cornerRadius, scale);
            RenderBorderTop(graphics, textureLength, thickness, cornerRadius, scale);
            RenderBorderRight(graphics, textureLength, thickness, cornerRadius, scale);
            RenderBorderBottom(graphics, textureLength, thickness, cornerRadius, scale);
        }

        /// <summary>
        /// Stack-based scanline fill that works down columns of maskData, where false is open and
        /// true is drawn or already filled; maskData must cover the texture's width and height.
        /// Each popped seed is walked toward y 0 to the start of its open run, then filled
        /// downward.
        /// </summary>
        private static void FloodFill(Texture2D bmp, int x, int y, UnityEngine.Color replacementColor,
                         bool[,] maskData, bool targetColor) {
            // The passed targetColor is replaced by the mask value at the start point.
            targetColor = maskData[x, y];

            // Starting on a drawn pixel fills nothing.
            if (targetColor != false)
                return;

            var Stack = new Stack<(int x, int y)>();

            Stack.Push((x, y));

            while (Stack.Count != 0) {
                var pt = Stack.Pop();
                int y1 = pt.y;

                while (y1 >= 0 && maskData[pt.x, y1] == targetColor)
                    y1--;
                y1++;

                bool spanLeft = false, spanRight = false;

                // The blocked cell just before the run is blended and marked: its colour is
                // weighted by its own alpha and the fill colour makes up the rest, with the fill's
                // alpha. A pixel with alpha 0.25 keeps a quarter of its colour and takes three
                // quarters of the fill.
                if (y1 > 0) {
                    var l = bmp.GetPixel(pt.x, y1 - 1);
                    var r = replacementColor;
                    bmp.SetPixel(pt.x, y1 - 1, new UnityEngine.Color(
                        l.r * l.a + r.r * (1 - l.a),
                        l.g * l.a + r.g * (1 - l.a),
                        l.b * l.a + r.b * (1 - l.a),
                        r.a));
                    maskData[pt.x, y1 - 1] = true;
                }
                // Fills open cells until a blocked cell or the last row, marking each so it is
                // never pushed again.
                while (y1 < bmp.height && maskData[pt.x, y1] == targetColor) {
                    bmp.SetPixel(pt.x, y1, replacementColor);
                    maskData[pt.x, y1] = true;

                    // Pushes one seed per open run in the left column; spanLeft stays set until a
                    // blocked neighbour ends that run.
                    if (spanLeft == false && pt.x > 0 && maskData[pt.x - 1, y1] == targetColor) {
                        Stack.Push((pt.x - 1, y1));
                        spanLeft = true;
                    }
                    else if (pt.x > 0 && maskData[pt.x - 1, y1] != targetColor) {
                        var l = bmp.GetPixel(pt.x - 1, y1);
                        var r = replacementColor;
                        bmp.SetPixel(pt.x - 1, y1, new UnityEngine.Color(
                            l.r * l.a + r.r * (1 - l.a),
                            l.g * l.a + r.g * (1 - l.a),
                            l.b * l.a + r.b * (1 - l.a),
                            r.a));
                        maskData[pt.x - 1, y1] = true;
                        if (spanLeft && pt.x > 0)
                            spanLeft = false;
                    }
                    // Applies the same seeding and blending to the right column, bounded by the
                    // texture width.
                    if (spanRight == false && pt.x < bmp.width - 1 && maskData[pt.x + 1, y1] == targetColor) {
                        Stack.Push((pt.x + 1, y1));
                        spanRight = true;
                    }
                    else if (pt.x < bmp.width - 1 && maskData[pt.x + 1, y1] != targetColor) {
                        var l = bmp.GetPixel(pt.x + 1, y1);
                        var r = replacementColor;
                        bmp.SetPixel(pt.x + 1, y1, new UnityEngine.Color(
                            l.r * l.a + r.r * (1 - l.a),
                            l.g * l.a + r.g * (1 - l.a),
                            l.b * l.a + r.b * (1 - l.a),
                            r.a));
                        maskData[pt.x + 1, y1] = true;
                        if (spanRight && pt.x < bmp.width - 1)
                            spanRight = false;
                    }
                    y1++;
                }
                // Blends the blocked cell that ended the run, unless the run reached the last row.
                if (y1 < bmp.height) {
                    var l = bmp.GetPixel(pt.x, y1);
                    var r = replacementColor;
                    bmp.SetPixel(pt.x, y1, new UnityEngine.Color(
                        l.r * l.a + r.r * (1 - l.a),
                        l.g * l.a + r.g * (1 - l.a),
                        l.b * l.a + r.b * (1 - l.a),
                        r.a));
                    maskData[pt.x, y1] = true;
                }
            }
        }
    }
}

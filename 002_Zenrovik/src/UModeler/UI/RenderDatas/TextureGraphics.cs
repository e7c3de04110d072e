/*
 * Plots pixels from the Graphics base into a Texture2D. Each pixel passes through bounds and mask
 * checks, has its alpha scaled by the coverage given with it, and is recorded in MaskData once
 * written.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.UModeler.UI.RenderDatas
{
    public class TextureGraphics : Graphics
    {
        private readonly List<ITextureDrawingMask> maskList = new List<ITextureDrawingMask>();
        private Texture2D texture;
        private bool[,] maskData;

        public void SetMask(ITextureDrawingMask mask)
        {
            this.maskList.Clear();
            if (mask != null)
            {
                this.maskList.Add(mask);
            }
        }

        public bool[,] MaskData => this.maskData;
        public Texture2D Texture
        {
            get => this.texture;
            set
            {
                this.texture = value ?? throw new System.ArgumentNullException("value");
                // Assigning a texture resets MaskData to a fresh, all-false grid of the texture's
                // size.
                this.maskData = new bool[this.texture.width, this.texture.height];
            }
        }
        public IList<ITextureDrawingMask> Masks => this.maskList;
        public Color Color { get; set; }

        protected override void OnPixelSet(double x, double y, double? a)
        {
            if (this.CanDraw(x, y, a))
            {
                int pixelX = (int)x;
                // y is flipped, so on a 16-pixel-high texture a y of 0 writes row 15; fractional
                // coordinates are truncated.
                int pixelY = (int)(this.Texture.height - 1 - y);
                // Coverage a runs from 0 to 255, so 128 gives an alpha of about 0.5 and halves the
                // colour's own alpha, while null draws the colour unchanged.
                float alpha = a.HasValue ? (float)(a.Value / 255d) : 1f;
                Color color = a.HasValue ? new Color(this.Color.r, this.Color.g, this.Color.b, this.Color.a * alpha) : this.Color;
                this.Texture.SetPixel(pixelX, pixelY, color);
                this.maskData[pixelX, pixelY] = true;
            }
        }

        private bool CanDraw(double x, double y, double? a)
        {
            if (this.Texture == null || x < 0.0 || x >= this.Texture.width || (y < 0.0 || y >= this.Texture.height))
                return false;
            foreach (ITextureDrawingMask mask in this.Masks)
            {
                if (!mask.Test(x, y, a))
                    return false;
            }
            return true;
        }
    }
}

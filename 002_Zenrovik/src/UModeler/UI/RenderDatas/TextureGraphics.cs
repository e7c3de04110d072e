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
                this.maskData = new bool[this.texture.width, this.texture.height];
            }
        }
        public IList<ITextureDrawingMask> Masks => this.maskList;
        public Color Color { get; set; }

        protected override void OnPixelSet(double x, double y, double? a)
        {
            if (this.CanDraw(x, y, a))
            {
                int num1 = (int)x;
                int num2 = (int)((double)(this.Texture.height - 1) - y);
                float num3 = a.HasValue ? (float)(a.Value / 255d) : 1f;
                Color color1 = a.HasValue ? new Color(this.Color.r, this.Color.g, this.Color.b, this.Color.a * num3) : this.Color;
                this.Texture.SetPixel(num1, num2, color1);
                this.maskData[num1, num2] = true;
            }
        }

        private bool CanDraw(double x, double y, double? a)
        {
            if (this.Texture == null || x < 0.0 || x >= (double)this.Texture.width || (y < 0.0 || y >= (double)this.Texture.height))
                return false;
            foreach (ITextureDrawingMask mask in (IEnumerable<ITextureDrawingMask>)this.Masks)
            {
                if (!mask.Test(x, y, a))
                    return false;
            }
            return true;
        }
    }
}

// Stand-in for Unity's Gradient: colour and alpha keys blended linearly by Evaluate.
namespace UnityEngine
{
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [System.Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        /// <summary>The colour at time (0..1): the keys either side blended, held flat past the ends.</summary>
        public Color Evaluate(float time)
        {
            Color c = colorKeys[colorKeys.Length - 1].color;
            for (int i = 0; i < colorKeys.Length; i++)
            {
                if (time <= colorKeys[i].time)
                {
                    c = i == 0 ? colorKeys[0].color
                        : Color.Lerp(colorKeys[i - 1].color, colorKeys[i].color, (time - colorKeys[i - 1].time) / (colorKeys[i].time - colorKeys[i - 1].time));
                    break;
                }
            }
            float a = alphaKeys[alphaKeys.Length - 1].alpha;
            for (int i = 0; i < alphaKeys.Length; i++)
            {
                if (time <= alphaKeys[i].time)
                {
                    a = i == 0 ? alphaKeys[0].alpha
                        : Mathf.Lerp(alphaKeys[i - 1].alpha, alphaKeys[i].alpha, (time - alphaKeys[i - 1].time) / (alphaKeys[i].time - alphaKeys[i - 1].time));
                    break;
                }
            }
            c.a = a;
            return c;
        }
    }
}

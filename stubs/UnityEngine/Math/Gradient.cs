/* Stand-in for Unity's Gradient: colour and alpha keys blended linearly; a new Gradient is white throughout. */
using System;

namespace UnityEngine
{
    /// <summary>
    /// Evaluates colour and alpha keys separately, blending the pair around the time and holding
    /// the end keys outside; unlike Unity, there is no Fixed mode.
    /// </summary>
    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };

        public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            Color color = Color.white;
            if (colorKeys.Length > 0)
            {
                int i = Segment(colorKeys.Length, k => colorKeys[k].time, time, out float t);
                color = Color.Lerp(colorKeys[i].color, colorKeys[Math.Min(i + 1, colorKeys.Length - 1)].color, t);
            }
            if (alphaKeys.Length > 0)
            {
                int i = Segment(alphaKeys.Length, k => alphaKeys[k].time, time, out float t);
                color.a = Mathf.Lerp(alphaKeys[i].alpha, alphaKeys[Math.Min(i + 1, alphaKeys.Length - 1)].alpha, t);
            }
            return color;
        }

        /// <summary>The key before time (keys sorted by time) and how far time is towards the next one.</summary>
        private static int Segment(int count, Func<int, float> timeOf, float time, out float t)
        {
            t = 0f;
            if (time <= timeOf(0))
                return 0;
            for (int i = 0; i < count - 1; i++)
            {
                float t0 = timeOf(i), t1 = timeOf(i + 1);
                if (time <= t1)
                {
                    t = t1 > t0 ? (time - t0) / (t1 - t0) : 1f;
                    return i;
                }
            }
            return count - 1;
        }
    }
}

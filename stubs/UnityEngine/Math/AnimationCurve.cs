/* Stand-in for Unity's AnimationCurve: keyframes joined by cubic Hermite segments, clamped before the first key and
 * after the last. */
using System;

namespace UnityEngine
{
    /// <summary>
    /// Interpolates with a cubic Hermite segment between the two keys around a time and holds the
    /// first or last value outside them; unlike Unity, this stub has no wrap modes or weighted
    /// tangents.
    /// </summary>
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private Keyframe[] m_Curve;

        public AnimationCurve(params Keyframe[] keys)
        {
            m_Curve = keys ?? new Keyframe[0];
            Array.Sort(m_Curve, (a, b) => a.time.CompareTo(b.time));
        }

        public AnimationCurve() : this(new Keyframe[0])
        {
        }

        public Keyframe[] keys => (Keyframe[])m_Curve.Clone();

        public int length => m_Curve.Length;

        public Keyframe this[int index] => m_Curve[index];

        public float Evaluate(float time)
        {
            if (m_Curve.Length == 0)
                return 0f;
            if (time <= m_Curve[0].time)
                return m_Curve[0].value;
            Keyframe last = m_Curve[m_Curve.Length - 1];
            if (time >= last.time)
                return last.value;
            int i = 1;
            while (m_Curve[i].time < time)
                i++;
            Keyframe k0 = m_Curve[i - 1], k1 = m_Curve[i];
            float dt = k1.time - k0.time;
            float t = (time - k0.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * dt * k0.outTangent
                + (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * dt * k1.inTangent;
        }
    }
}

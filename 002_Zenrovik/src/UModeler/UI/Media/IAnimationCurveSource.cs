using UnityEngine;

namespace Zenrovik.UModeler.UI.Media
{
    public interface IAnimationCurveSource
    {
        AnimationCurve this[string name] { get; }
    }

    [System.Obsolete]
    /// <summary>
    /// WPF에서 사용하는 것을 UModeler에 맞게 조정한중입니다. 
    /// </summary>
    public enum EndBehaviour
    {
        None,
        DefaultValue,
        FirstValue,
        LastValue
    }
}

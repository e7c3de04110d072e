using System;

namespace Zenrovik.UModeler.Models
{
    /// <summary>
    /// 색상 편집.
    /// 색상의 세기로 나누어서 편집할 수 있다.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ColorIntensityEditorAttribute : UMPropertyEditorAttribute
    {
        public ColorIntensityEditorAttribute() : base("Zenrovik.UModeler.Editor.UI.Controls.PropertyEditors.UnityEditors.ColorIntensityEditor, Zenrovik.CyneZa.Editor, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null")
        {
            // nop
        }
    }
}

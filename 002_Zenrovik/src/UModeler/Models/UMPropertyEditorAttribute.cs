/*
 * Stores the editor type for a property as a string, either given directly or taken from a Type's
 * assembly-qualified name.
 */
using System;

namespace Zenrovik.UModeler.Models
{
    [AttributeUsage(AttributeTargets.Property)]
    public class UMPropertyEditorAttribute : Attribute
    {
        public UMPropertyEditorAttribute(string editorTypeName)
        {
            EditorTypeName = editorTypeName ?? throw new ArgumentNullException(nameof(editorTypeName));
        }
        public UMPropertyEditorAttribute(Type editorType)
        {
            if (editorType == null) throw new ArgumentNullException(nameof(editorType));
            EditorTypeName = editorType.AssemblyQualifiedName;
        }
        public string EditorTypeName { get; }
        /// <summary>
        /// Resolved with Type.GetType on every read, which returns null when the type cannot be
        /// found.
        /// </summary>
        public Type EditorType => Type.GetType(EditorTypeName);
    }
}

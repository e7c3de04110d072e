/*
 * Marks a property or field for an object editor, whose type is passed to the base by
 * assembly-qualified name. The target object type is kept as a string and converted through
 * ObjectType.
 */
using System;

namespace Zenrovik.UModeler.Models {
	/// <summary>
	/// オブジェクト用のエディターで編集することを示すAttribute。
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class ObjectEditorAttribute : UMPropertyEditorAttribute {
		/// <summary>
		/// オブジェクトの型名。
		/// </summary>
		public string ObjectTypeName { get; set; } = string.Empty;

		/// <summary>
		/// クラスの新しいインスタンスを初期化する。
		/// </summary>
		public ObjectEditorAttribute() : base("Zenrovik.UModeler.Editor.UI.Controls.PropertyEditors.UnityEditors.ObjectEditor, Zenrovik.CyneZa.Editor, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null") {
		}

		/// <summary>
		/// シーンオブジェクトを許可するかどうか。
		/// </summary>
		public bool AllowSceneObjects { get; set; } = false;

		/// <summary>
		/// オブジェクトの型を取得・設定します。
		/// </summary>
		public Type ObjectType {
			get => Type.GetType(ObjectTypeName);
			// Storing the assembly-qualified name lets the getter resolve types from other
			// assemblies; null is stored as an empty string.
			set => ObjectTypeName = value != null ? value.AssemblyQualifiedName : string.Empty;
		}
	}
}

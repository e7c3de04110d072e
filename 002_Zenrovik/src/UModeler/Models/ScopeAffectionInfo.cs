namespace Zenrovik.UModeler.Models {
	/// <summary>
	/// Structure holding how a scope affects a target.
	/// </summary>
	public struct ScopeAffectionInfo {
		/// <summary>
		/// Scope name.
		/// </summary>
		public string Scope { get; set; }

		/// <summary>
		/// Whether the effect is lazy.
		/// </summary>
		public bool IsLazy { get; set; }

		/// <summary>
		/// 追加カウント。
		/// </summary>
		public int AdditionalCount { get; set; }
	}
}

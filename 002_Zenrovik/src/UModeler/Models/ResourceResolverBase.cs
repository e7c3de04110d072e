using System;
using Object = UnityEngine.Object;

namespace Zenrovik.UModeler.Models {
	/// <summary>
	/// <see cref="IResourceResolver"/>および<see cref="ResourceResolverAttribute"/>のための基本クラスです。
	/// </summary>
	public abstract class ResourceResolverBase : IResourceResolver {
		/// <summary>
		/// リソースを解決します。
		/// </summary>
		/// <param name="resourcePath">リソースのパス。</param>
		/// <param name="resourceType">リソースの型。</param>
		/// <returns>解決したリソースのインスタンス。</returns>
		protected abstract Object OnResolve(string resourcePath, Type resourceType);

		/// <summary>
		/// リソースを解決します。
		/// </summary>
		/// <param name="resourcePath">リソースのパス。</param>
		/// <param name="resourceType">リソースの型。</param>
		/// <returns>解決したリソースのインスタンス。</returns>
		Object IResourceResolver.Resolve(string resourcePath, Type resourceType) {
			return OnResolve(resourcePath, resourceType);
		}
	}
}

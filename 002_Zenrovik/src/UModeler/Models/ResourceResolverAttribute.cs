using System;

namespace Zenrovik.UModeler.Models {
	/// <summary>
	/// <see cref="ResourceResolverBase"/>として機能することを示します。
	/// <see cref="ResourceResolverBase"/>は直列化プロセスで他のリソースのパスを解決するために使用します。
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ResourceResolverAttribute : Attribute {
	}
}

/*
 * Reads an integer priority declared on a class through PriorityAttribute. A type or member
 * without the attribute gets 0. Inherited attributes are ignored because both lookups pass false
 * for inherit.
 */
using System;
using System.Reflection;

namespace Zenrovik.CyneZa.Runtime {
	[AttributeUsage(AttributeTargets.Class)]
	public class PriorityAttribute : Attribute {
		public PriorityAttribute(int priority) {
			Priority = priority;
		}

		public int Priority { get; }

		public static int GetPriority(Type type) {
			var attribute = Attribute.GetCustomAttribute(type, typeof(PriorityAttribute), false);
			return attribute is PriorityAttribute priorityAttribute? priorityAttribute.Priority : 0;
		}

		public static int GetPriority(MemberInfo memberInfo) {
			var attribute = Attribute.GetCustomAttribute(memberInfo, typeof(PriorityAttribute), false);
			return attribute is PriorityAttribute priorityAttribute ? priorityAttribute.Priority : 0;
		}
	}
}

/*
 * Builds a slash-separated resource path from a type, an object's type, a namespace or a raw
 * string, and loads Unity objects from it through ResourceUtility. Dots in type and namespace
 * names become slashes, and a given name is appended as the last segment.
 */
using System;
using Zenrovik.UModeler.Models;
using UnityEngine;

namespace Zenrovik.UModeler.UI.Data {
	public class ResourcePath {
		// Class Public Methods
		public ResourcePath(Type type) {
			if(type == null) {
				throw new ArgumentNullException("type");
			}
			
			this.path = type.FullName.Replace(".", "/") ?? "";
		}

		public ResourcePath(Type type, string name) {
			if(type == null) {
				throw new ArgumentNullException("type");
			}

			if(name == null) {
				throw new ArgumentNullException("name");
			}
			
			// Example: type A.B.C with name "Icon" gives "A/B/C/Icon".
			this.path = type.FullName.Replace(".", "/") + "/" + name;
		}

		public ResourcePath(object obj, string name) {
			if(obj == null) {
				throw new ArgumentNullException("obj");
			}

			if(name == null) {
				throw new ArgumentNullException("name");
			}
			
			// Uses the runtime type, so a derived instance yields its own type's path.
			this.path = obj.GetType().FullName.Replace(".", "/") + "/" + name;
		}

		public ResourcePath(string @namespace, string name) {
			if(@namespace == null) {
				throw new ArgumentNullException("namespace");
			}

			if(name == null) {
				throw new ArgumentNullException("name");
			}
			
			this.path = @namespace.Replace(".", "/") + "/" + name;
		}

		public ResourcePath(string path) {
			// Stored as is, without converting dots to slashes.
			this.path = path ?? throw new ArgumentNullException("path");
		}
		
		// Object Public Methods
		public override string ToString() {
			return this.path;
		}

		// Class Pulbic Methods
		public UnityEngine.Object Load(Type resourceType) {
			return ResourceUtility.Load(path, resourceType);
		}

		public T Load<T>() where T : UnityEngine.Object {
			return ResourceUtility.Load<T>(path);
		}
		
		// Class Fields
		private readonly string path;
	}
}

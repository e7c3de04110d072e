/*
 * Binds a UI element property to a method found by reflection on a data source, and exposes it as
 * an invokable action with an optional enable condition. A BindingItem built from the binding's
 * CanMethodPath supplies both the data source and the condition value. Whenever that item reports
 * a change, Refresh re-resolves the target method if the source object differs, re-reads the
 * condition and raises CanInvokeChanged. Method lookup walks the dot-separated path through
 * properties, trying a synchronous method first and then the same name with "Async" appended.
 * Invoke fills the parameters and either runs the method directly or awaits a returned Task,
 * logging any exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Zenrovik.UModeler.UI.Input;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenrovik.UModeler.UI.Data {
	internal class ActionBindingItem : IAction, IDisposable {
		public ActionBindingItem(UIElement element, UIElementProperty property, ActionBinding actionBinding) {
			this.Element = element;
			this.Property = property;
			this.actionBinding = actionBinding;
			
			this.canPropertyItem = new BindingItem(element, property, actionBinding, actionBinding.CanMethodPath, true);
			this.methodPath = actionBinding.MethodPath;
			
			// Refresh runs before subscribing, so the method and the condition are resolved at
			// once rather than on the first change notification.
			Refresh();

			this.canPropertyItem.ValueChanged += CanPropertyItem_ValueChanged;
		}

		public override string ToString() {
			if(source != null) {
				return string.Format("{0}: {1}", this.source.GetType().Name, this.methodInfo);
			}

			return base.ToString();
		}
		
		public void Dispose() {
			// Detaches from the condition item before disposing it, then asks the element to
			// refresh the bound property.
			this.canPropertyItem.ValueChanged -= CanPropertyItem_ValueChanged;
			(this.canPropertyItem as IDisposable)?.Dispose();
			Element.RefreshValue(Property);
		}

		public void Refresh() {
			if(Property.Key != null) {
				Element.RefreshValue(Property.Key);
			}
			else {
				Element.RefreshValue(Property);
			}

			// Method lookup only reruns when the condition item's data source has changed, so
			// repeated notifications from the same source reuse the cached method and target.
			if(!Equals(this.source, canPropertyItem.DataSource)) {
				this.source = canPropertyItem.DataSource;

				this.obj = this.canPropertyItem.DataSource;
				// GetMethodInfo may replace obj with the object at the end of the property chain,
				// which becomes the invocation target; a failed lookup clears it.
				this.methodInfo = this.obj != null ? GetMethodInfo(ref this.obj, this.methodPath) : null;
				this.obj = (this.methodInfo != null) ? this.obj : null;

				this.parameterType = (this.methodInfo != null) ? this.methodInfo.GetParameters().FirstOrDefault()?.ParameterType : null;
				this.isAsync = (this.methodInfo != null) ? this.methodInfo.Name.EndsWith("Async") && typeof(Task).IsAssignableFrom(this.methodInfo.ReturnType) : false;
			}

			// With no condition path, or an invalid condition item, the action is enabled;
			// otherwise the raw value is stored for CanInvoke to interpret.
			this.canProperty = (this.actionBinding.CanMethodPath != string.Empty && this.canPropertyItem.IsValid) ? this.canPropertyItem.GetValue() : true;

			canInvokeChanged?.Invoke(this, EventArgs.Empty);
		}
		
		private void CanPropertyItem_ValueChanged(object sender, EventArgs e) {
			Refresh();
		}

		/// <summary>
		/// Example: for the path "Document.Save", Save is looked up on the value of
		/// source.Document; if none fits, "Document.SaveAsync" is tried. source is only updated on
		/// success, so the error names the original type.
		/// </summary>
		private static MethodInfo GetMethodInfo(ref object source, string sourcePath) {
			object originalSource = source;
			object syncSource = source;
			MethodInfo syncMethodInfo;
			if((syncMethodInfo = GetSyncMethodInfo(ref syncSource, sourcePath)) != null) {
				source = syncSource;
				return syncMethodInfo;
			}
			object asyncSource = source;
			MethodInfo asyncMethodInfo;
			if((asyncMethodInfo = GetAsyncMethodInfo(ref asyncSource, sourcePath + "Async")) != null) {
				source = asyncSource;
				return asyncMethodInfo;
			}

			Debug.LogError("Source '" + originalSource.GetType().FullName + "' does not have Method '" + sourcePath + "'.");
			return null;
		}

		/// <summary>
		/// Every segment but the last is read as a public property; a missing property or a null
		/// intermediate value yields null. For the last segment, a one-parameter overload is
		/// preferred over a parameterless one.
		/// </summary>
		private static MethodInfo GetSyncMethodInfo(ref object source, string sourcePath) {
			MethodInfo methodInfo;
			
			if(source != null) {
				string[] names = sourcePath.Split('.');
				object src = source;
				for(int index = 0; index < names.Length; ++index) {
					string name = names[index];
					if(source == null) {
						return null;
					}

					Type type = source.GetType();

					if(index == names.Length - 1) {
						methodInfo = FindMethodWithParameter(type, name)
							?? FindMethod(type, name);

						if(methodInfo != null && !VerifyMethod(methodInfo)) {
							Debug.LogError("Invalid method type: '" + methodInfo.DeclaringType.FullName + "." + methodInfo.Name + "'");
							return null;
						}

						return methodInfo;
					}
				
					PropertyInfo property = type.GetProperty(name);
					if(property == null) {
						return null;
					}

					src = property.GetValue(source);
					source = src;
				}
			}
			
			return null;
		}

		/// <summary>
		/// Allows at most one ActionBindingContext parameter and at most one other parameter, in
		/// any order; parameterless methods pass.
		/// </summary>
		private static bool VerifyMethod(MethodInfo methodInfo) {
			ParameterInfo[] parameterInfos = methodInfo.GetParameters();
			if(parameterInfos.Any()) {
				bool hasValidParameter = false;
				bool hasValidActionBindingContextParameter = false;
				foreach(ParameterInfo parameterInfo in parameterInfos) {
					if(parameterInfo.ParameterType == typeof(ActionBindingContext)) {
						if(hasValidActionBindingContextParameter) {
							return false;
						}
						hasValidActionBindingContextParameter = true;
					}
					else {
						if(hasValidParameter) {
							return false;
						}
						hasValidParameter = true;
					}
				}
			}
			return true;
		}

		private static MethodInfo FindMethod(Type type, string name) {
			// bindingFlags includes non-public instance methods, so private handlers on the source
			// are found too; static methods are not.
			foreach(MethodInfo methodInfo in type.GetMethods(bindingFlags).Where(item => item.Name == name)) {
				if(!methodInfo.GetParameters().Any()) {
					return methodInfo;
				}
			}

			return null;
		}

		private static MethodInfo FindMethodWithParameter(Type type, string name) {
			foreach(MethodInfo methodInfo in type.GetMethods(bindingFlags).Where(item => item.Name == name)) {
				if(methodInfo.GetParameters().Length == 1) {
					return methodInfo;
				}
			}

			return null;
		}

		/// <summary>
		/// Unlike the synchronous lookup, the last segment is matched by exact signature, with no
		/// parameters first and then a single object parameter, and VerifyMethod is not applied.
		/// </summary>
		private static MethodInfo GetAsyncMethodInfo(ref object source, string sourcePath) {
			if(source != null) {
				string[] names = sourcePath.Split('.');
				object src = source;
				for(int index = 0; index < names.Length; ++index) {
					string name = names[index];
					if(source == null) {
						return null;
					}

					Type type = source.GetType();

					if(index == names.Length - 1) {
						Type[] types_WithoutParameter = new Type[0];
						Type[] types_WithObjectParameter = new[] { typeof(object) };
						
						return type.GetMethod(name, bindingFlags, null, types_WithoutParameter, null)
							?? type.GetMethod(name, bindingFlags, null, types_WithObjectParameter, null);
					}
				
					PropertyInfo property = type.GetProperty(name);
					if(property == null) {
						return null;
					}

					src = property.GetValue(source);
					source = src;
				}
			}

			return null;
		}
		
		private void Invoke(object[] args) {
			string methodFullName = this.methodInfo.DeclaringType.FullName + "." + this.methodInfo.Name;
			
			try {
				this.methodInfo.Invoke(this.obj, args);
			}
			catch(Exception e) {
				Debug.LogError("Action '" + methodFullName + "' failed to execute.\nSee the exception message immediately below for details.");
				Debug.LogException(e);
			}
		}
		
		/// <summary>
		/// The caller does not wait for completion; exceptions from the call or from the awaited
		/// Task are caught and logged here.
		/// </summary>
		private async void InvokeAsync(object[] args) {
			string methodFullName = this.methodInfo.DeclaringType.FullName + "." + this.methodInfo.Name;
			
			try {
				await (this.methodInfo.Invoke(this.obj, args) as Task);
			}
			catch(Exception e) {
				Debug.LogError("Asynchronous Action '" + methodFullName + "' failed to execute.\nSee the exception message immediately below for details.");
				Debug.LogException(e);
			}
		}
		
		event EventHandler IAction.CanInvokeChanged {
			add { canInvokeChanged += value; }
			remove { canInvokeChanged -= value; }
		}

		public UIElement Element { get; }
		public UIElementProperty Property { get; }

		public string Name => this.methodInfo != null ? this.methodInfo.Name : string.Empty;
		
		/// <summary>
		/// DBNull counts as enabled and a bool is used as is; any other value, or an unresolved
		/// method, disables the action.
		/// </summary>
		bool IAction.CanInvoke(object parameter) {
			if(methodInfo != null) {
				if(this.canProperty is DBNull) {
					return true;
				}

				switch(this.canProperty) {
					case bool value:
						return value;
				}

				return false;
			}
			return false;
		}

		void IAction.Invoke(object parameter) {
			// Each ActionBindingContext parameter gets a new context for this item, and every
			// other parameter gets the caller's value; for example, Save(ActionBindingContext c,
			// object p) receives [context, parameter].
			ParameterInfo[] parameterInfos = this.methodInfo.GetParameters();
			List<object> parameterList = new List<object>(parameterInfos.Length);

			foreach(ParameterInfo parameterInfo in parameterInfos) {
				if(parameterInfo.ParameterType == typeof(ActionBindingContext)) {
					parameterList.Add(new ActionBindingContext(this));
				}
				else {
					parameterList.Add(parameter);
				}
			}

			object[] args = parameterList.ToArray();
			
			if(!typeof(Task).IsAssignableFrom(methodInfo.ReturnType)) {
				this.Invoke(args);
			}
			else {
				this.InvokeAsync(args);
			}
		}
		
		private readonly ActionBinding actionBinding;
		private readonly string methodPath;
		private readonly BindingItem canPropertyItem;

		/// <summary>
		/// source is the condition item's data source as last seen by Refresh; obj is the resolved
		/// target, which differs from it when the path walks properties.
		/// </summary>
		private object source;
		private object obj;
		private MethodInfo methodInfo;
		private object canProperty;
		private Type parameterType;
		private bool isAsync;

		private static readonly BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
		
		private EventHandler canInvokeChanged;
	}
}

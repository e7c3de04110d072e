/*
 * Keeps a process-wide registry of typed properties for UI element types, along with the settings
 * that apply to each element type. The many generic and string-specific overloads build a settings
 * object from their arguments. They all funnel into four core methods: Register, RegisterReadOnly,
 * RegisterAttached and RegisterAttachedReadOnly. Each creates one UIElementProperty, files it
 * under its owner type in a static table and, for attached properties, also under a composed name.
 * Per-type settings come from registration plus AddOverride or AddAttachedOverride; GetSettings
 * resolves and caches them by walking base types. GetPropertyCount numbers non-attached properties
 * into storage slots, so a type's properties must be registered before its count is first taken,
 * because the count is cached.
 */
namespace Zenrovik.UModeler.UI {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using System.Text;
	using System.Xml.Linq;

	/// <summary>
	/// One instance stands for one registered property, and the instance itself is its identity. It
	/// holds the owner type, value type, name, an optional element type for attached use, and the
	/// settings declared per type.
	/// </summary>
	public class UIElementProperty {

		/// <summary>
		/// Shared table of every registered property, attached or not, grouped by the type passed
		/// as owner. Register and RegisterAttached fill it; the count, enumeration and lookup
		/// methods read it.
		/// </summary>
		private static readonly Dictionary<Type, UIElementPropertyCollection> propertiesByType = new Dictionary<Type, UIElementPropertyCollection>();
		/// <summary>
		/// Attached properties keyed by their composed name, for example "App:Foo.GetRow".
		/// Dictionary.Add throws ArgumentException if the same owner type and getter name are
		/// registered a second time.
		/// </summary>
		private static readonly Dictionary<string, UIElementProperty> attachedPropertyByName = new Dictionary<string, UIElementProperty>();
		/// <summary>
		/// Cached slot count per type, including the slots inherited from base types. Once a type
		/// has an entry, neither its count nor the Index values it handed out are recomputed.
		/// </summary>
		private static readonly Dictionary<Type, int> countByType = new Dictionary<Type, int>();

		/// <summary>
		/// Settings declared for this property, keyed by type. The constructor adds the
		/// registration entry under ElementType, and each override adds one more. A type can appear
		/// at most once, which the override methods check before adding.
		/// </summary>
		private readonly Dictionary<Type, UIElementPropertySettings> settingsByType = new Dictionary<Type, UIElementPropertySettings>();
		/// <summary>
		/// Despite its name, this is a lookup cache. It maps every type queried through GetSettings
		/// to the settings resolved for it. Adding an override removes the entries for the
		/// overridden type and its subclasses so they are resolved again.
		/// </summary>
		private readonly Dictionary<Type, UIElementPropertySettings> overrideByType = new Dictionary<Type, UIElementPropertySettings>();
		private readonly Type elementType;
		/// <summary>
		/// Assigned only by RegisterReadOnly and RegisterAttachedReadOnly. A non-null key is what
		/// makes IsReadOnly true.
		/// </summary>
		private UIElementPropertyKey key;

		/// <summary>
		/// Initialized to typeof(UIElement) and never assigned anywhere in this class.
		/// </summary>
		public Type AccessType { get; } = typeof(UIElement);
		/// <summary>
		/// This is the property's position in the PropertyData array that CreateFields builds. It
		/// stays -1 until GetPropertyCount numbers the owner type, and attached properties are
		/// never given a number here.
		/// </summary>
		internal int Index { get; set; } = -1;

		/// <summary>
		/// The generic owner-typed overloads require OwnerType to derive from UIElement. Each
		/// builds a typed settings object from its arguments, or none, and forwards to the
		/// Type-based Register&lt;T&gt;, so every path ends in the core Register.
		/// </summary>
		public static UIElementProperty Register<OwnerType, PropertyType>(string propertyName) where OwnerType : UIElement {
			return Register<PropertyType>(typeof(OwnerType), propertyName);
		}
		public static UIElementProperty Register<OwnerType, PropertyType>(string propertyName, PropertyType defaultValue) where OwnerType : UIElement {
			return Register<PropertyType>(typeof(OwnerType), propertyName, defaultValue);
		}
		/// <summary>
		/// The flags go to the FrameworkElementPropertySettings constructor, and the object
		/// initializer then sets DefaultValue on the same instance.
		/// </summary>
		public static UIElementProperty Register<OwnerType, PropertyType>(string propertyName, PropertyType defaultValue, FrameworkElementPropertyFlags flags) where OwnerType : UIElement {
			return Register<PropertyType>(typeof(OwnerType), propertyName, new FrameworkElementPropertySettings<OwnerType, PropertyType>(flags) { DefaultValue = defaultValue });
		}
		public static UIElementProperty Register<OwnerType, PropertyType>(string propertyName, UIElementPropertySettings<OwnerType, PropertyType> settings) where OwnerType : UIElement {
			return Register<PropertyType>(typeof(OwnerType), propertyName, settings);
		}
		public static UIElementProperty Register<OwnerType, PropertyType>(string propertyName, FrameworkElementPropertySettings<OwnerType, PropertyType> settings) where OwnerType : UIElement {
			return Register<PropertyType>(typeof(OwnerType), propertyName, settings);
		}
		/// <summary>
		/// The changed callback receives OwnerType-typed arguments because it is stored in settings
		/// typed to OwnerType and PropertyType.
		/// </summary>
		public static UIElementProperty Register<OwnerType, PropertyType>(string propertyName, UIElementPropertyChangedCallback<OwnerType, PropertyType> changedCallback) where OwnerType : UIElement {
			return Register<PropertyType>(typeof(OwnerType), propertyName, new UIElementPropertySettings<OwnerType, PropertyType> { ChangedCallback = changedCallback });
		}
		public static UIElementProperty Register<OwnerType, PropertyType>(string propertyName, UIElementPropertyChangedCallback<OwnerType, PropertyType> changedCallback, UIElementPropertyValueCallback<OwnerType, PropertyType> valueCallback) where OwnerType : UIElement {
			return Register<PropertyType>(typeof(OwnerType), propertyName, new UIElementPropertySettings<OwnerType, PropertyType> { ChangedCallback = changedCallback, ValueCallback = valueCallback });
		}
		public static UIElementProperty Register<OwnerType, PropertyType>(string propertyName, FrameworkElementPropertyFlags flags) where OwnerType : UIElement {
			return Register<PropertyType>(typeof(OwnerType), propertyName, new FrameworkElementPropertySettings<OwnerType, PropertyType>(flags));
		}
		/// <summary>
		/// These read-only twins mirror the overloads above. They return the UIElementPropertyKey
		/// created by the core RegisterReadOnly rather than the property itself.
		/// </summary>
		public static UIElementPropertyKey RegisterReadOnly<OwnerType, PropertyType>(string propertyName) where OwnerType : UIElement {
			return RegisterReadOnly<PropertyType>(typeof(OwnerType), propertyName);
		}
		public static UIElementPropertyKey RegisterReadOnly<OwnerType, PropertyType>(string propertyName, PropertyType defaultValue) where OwnerType : UIElement {
			return RegisterReadOnly<PropertyType>(typeof(OwnerType), propertyName, defaultValue);
		}
		public static UIElementPropertyKey RegisterReadOnly<OwnerType, PropertyType>(string propertyName, PropertyType defaultValue, FrameworkElementPropertyFlags flags) where OwnerType : UIElement {
			return RegisterReadOnly<PropertyType>(typeof(OwnerType), propertyName, new FrameworkElementPropertySettings<OwnerType, PropertyType>(flags) { DefaultValue = defaultValue });
		}
		public static UIElementPropertyKey RegisterReadOnly<OwnerType, PropertyType>(string propertyName, UIElementPropertySettings<OwnerType, PropertyType> settings) where OwnerType : UIElement {
			return RegisterReadOnly<PropertyType>(typeof(OwnerType), propertyName, settings);
		}
		public static UIElementPropertyKey RegisterReadOnly<OwnerType, PropertyType>(string propertyName, FrameworkElementPropertySettings<OwnerType, PropertyType> settings) where OwnerType : UIElement {
			return RegisterReadOnly<PropertyType>(typeof(OwnerType), propertyName, settings);
		}
		public static UIElementPropertyKey RegisterReadOnly<OwnerType, PropertyType>(string propertyName, UIElementPropertyChangedCallback<OwnerType, PropertyType> changedCallback) where OwnerType : UIElement {
			return RegisterReadOnly<PropertyType>(typeof(OwnerType), propertyName, new UIElementPropertySettings<OwnerType, PropertyType> { ChangedCallback = changedCallback });
		}
		public static UIElementPropertyKey RegisterReadOnly<OwnerType, PropertyType>(string propertyName, UIElementPropertyChangedCallback<OwnerType, PropertyType> changedCallback, UIElementPropertyValueCallback<OwnerType, PropertyType> valueCallback) where OwnerType : UIElement {
			return RegisterReadOnly<PropertyType>(typeof(OwnerType), propertyName, new UIElementPropertySettings<OwnerType, PropertyType> { ChangedCallback = changedCallback, ValueCallback = valueCallback });
		}
		public static UIElementPropertyKey RegisterReadOnly<OwnerType, PropertyType>(string propertyName, FrameworkElementPropertyFlags flags) where OwnerType : UIElement {
			return RegisterReadOnly<PropertyType>(typeof(OwnerType), propertyName, new FrameworkElementPropertySettings<OwnerType, PropertyType>(flags));
		}
		/// <summary>
		/// The two-type-argument attached overloads fix the element type to UIElement, so the
		/// property accepts any element. OwnerType has no constraint here, so the declaring type
		/// does not itself have to be an element.
		/// </summary>
		public static UIElementProperty RegisterAttached<OwnerType, PropertyType>(string getterName) {
			return RegisterAttached<OwnerType, PropertyType, UIElement>(getterName);
		}
		public static UIElementProperty RegisterAttached<OwnerType, PropertyType>(string getterName, PropertyType defaultValue) {
			return RegisterAttached<OwnerType, PropertyType, UIElement>(getterName, defaultValue);
		}
		public static UIElementProperty RegisterAttached<OwnerType, PropertyType>(string getterName, PropertyType defaultValue, FrameworkElementPropertyFlags flags) {
			return RegisterAttached<OwnerType, PropertyType, UIElement>(getterName, new FrameworkElementPropertySettings<UIElement, PropertyType>(flags) { DefaultValue = defaultValue });
		}
		public static UIElementProperty RegisterAttached<OwnerType, PropertyType>(string getterName, UIElementPropertySettings<UIElement, PropertyType> settings) {
			return RegisterAttached<OwnerType, PropertyType, UIElement>(getterName, settings);
		}
		public static UIElementProperty RegisterAttached<OwnerType, PropertyType>(string getterName, FrameworkElementPropertySettings<UIElement, PropertyType> settings) {
			return RegisterAttached<OwnerType, PropertyType, UIElement>(getterName, settings);
		}
		/// <summary>
		/// This forwards the callback unchanged to the three-argument overload, which wraps it in
		/// UIElementPropertySettings&lt;UIElement, PropertyType&gt;.
		/// </summary>
		public static UIElementProperty RegisterAttached<OwnerType, PropertyType>(string getterName, UIElementPropertyChangedCallback<UIElement, PropertyType> changedCallback) {
			return RegisterAttached<OwnerType, PropertyType, UIElement>(getterName, changedCallback);
		}
		public static UIElementProperty RegisterAttached<OwnerType, PropertyType>(string getterName, UIElementPropertyChangedCallback<UIElement, PropertyType> changedCallback, UIElementPropertyValueCallback<UIElement, PropertyType> valueCallback) {
			return RegisterAttached<OwnerType, PropertyType, UIElement>(getterName, changedCallback, valueCallback);
		}
		public static UIElementProperty RegisterAttached<OwnerType, PropertyType>(string getterName, FrameworkElementPropertyFlags flags) {
			return RegisterAttached<OwnerType, PropertyType, UIElement>(getterName, new FrameworkElementPropertySettings<UIElement, PropertyType>(flags));
		}
		/// <summary>
		/// The three-type-argument forms let the caller narrow the element type. Settings and
		/// callbacks are typed to ElementType, and RegisterAttached rejects an ElementType that is
		/// not UIElement or a subclass.
		/// </summary>
		public static UIElementProperty RegisterAttached<OwnerType, PropertyType, ElementType>(string getterName) where ElementType : UIElement {
			return RegisterAttached<PropertyType>(typeof(OwnerType), typeof(ElementType), getterName);
		}
		public static UIElementProperty RegisterAttached<OwnerType, PropertyType, ElementType>(string getterName, PropertyType defaultValue) where ElementType : UIElement {
			return RegisterAttached<PropertyType>(typeof(OwnerType), typeof(ElementType), getterName, defaultValue);
		}
		public static UIElementProperty RegisterAttached<OwnerType, PropertyType, ElementType>(string getterName, PropertyType defaultValue, FrameworkElementPropertyFlags flags) where ElementType : UIElement {
			return RegisterAttached<PropertyType>(typeof(OwnerType), typeof(ElementType), getterName, new FrameworkElementPropertySettings<ElementType, PropertyType>(flags) { DefaultValue = defaultValue });
		}
		public static UIElementProperty RegisterAttached<OwnerType, PropertyType, ElementType>(string getterName, UIElementPropertySettings<ElementType, PropertyType> settings) where ElementType : UIElement {
			return RegisterAttached<PropertyType>(typeof(OwnerType), typeof(ElementType), getterName, settings);
		}
		public static UIElementProperty RegisterAttached<OwnerType, PropertyType, ElementType>(string getterName, FrameworkElementPropertySettings<ElementType, PropertyType> settings) where ElementType : UIElement {
			return RegisterAttached<PropertyType>(typeof(OwnerType), typeof(ElementType), getterName, settings);
		}
		public static UIElementProperty RegisterAttached<OwnerType, PropertyType, ElementType>(string getterName, UIElementPropertyChangedCallback<ElementType, PropertyType> changedCallback) where ElementType : UIElement {
			return RegisterAttached<PropertyType>(typeof(OwnerType), typeof(ElementType), getterName, new UIElementPropertySettings<ElementType, PropertyType> { ChangedCallback = changedCallback });
		}
		public static UIElementProperty RegisterAttached<OwnerType, PropertyType, ElementType>(string getterName, UIElementPropertyChangedCallback<ElementType, PropertyType> changedCallback, UIElementPropertyValueCallback<ElementType, PropertyType> valueCallback) where ElementType : UIElement {
			return RegisterAttached<PropertyType>(typeof(OwnerType), typeof(ElementType), getterName, new UIElementPropertySettings<ElementType, PropertyType> { ChangedCallback = changedCallback, ValueCallback = valueCallback });
		}
		public static UIElementProperty RegisterAttached<OwnerType, PropertyType, ElementType>(string getterName, FrameworkElementPropertyFlags flags) where ElementType : UIElement {
			return RegisterAttached<PropertyType>(typeof(OwnerType), typeof(ElementType), getterName, new FrameworkElementPropertySettings<ElementType, PropertyType>(flags));
		}
		/// <summary>
		/// These are the read-only counterparts of the attached overloads. They use UIElement as
		/// the element type and return the key from the core RegisterAttachedReadOnly.
		/// </summary>
		public static UIElementPropertyKey RegisterAttachedReadOnly<OwnerType, PropertyType>(string getterName) {
			return RegisterAttachedReadOnly<OwnerType, PropertyType, UIElement>(getterName);
		}
		public static UIElementPropertyKey RegisterAttachedReadOnly<OwnerType, PropertyType>(string getterName, PropertyType defaultValue) {
			return RegisterAttachedReadOnly<OwnerType, PropertyType, UIElement>(getterName, defaultValue);
		}
		public static UIElementPropertyKey RegisterAttachedReadOnly<OwnerType, PropertyType>(string getterName, PropertyType defaultValue, FrameworkElementPropertyFlags flags) {
			return RegisterAttachedReadOnly<OwnerType, PropertyType, UIElement>(getterName, new FrameworkElementPropertySettings<UIElement, PropertyType>(flags) { DefaultValue = defaultValue });
		}
		public static UIElementPropertyKey RegisterAttachedReadOnly<OwnerType, PropertyType>(string getterName, UIElementPropertySettings<UIElement, PropertyType> settings) {
			return RegisterAttachedReadOnly<OwnerType, PropertyType, UIElement>(getterName, settings);
		}
		public static UIElementPropertyKey RegisterAttachedReadOnly<OwnerType, PropertyType>(string getterName, FrameworkElementPropertySettings<UIElement, PropertyType> settings) {
			return RegisterAttachedReadOnly<OwnerType, PropertyType, UIElement>(getterName, settings);
		}
		public static UIElementPropertyKey RegisterAttachedReadOnly<OwnerType, PropertyType>(string getterName, UIElementPropertyChangedCallback<UIElement, PropertyType> changedCallback) {
			return RegisterAttachedReadOnly<OwnerType, PropertyType, UIElement>(getterName, changedCallback);
		}
		public static UIElementPropertyKey RegisterAttachedReadOnly<OwnerType, PropertyType>(string getterName, UIElementPropertyChangedCallback<UIElement, PropertyType> changedCallback, UIElementPropertyValueCallback<UIElement, PropertyType> valueCallback) {
			return RegisterAttachedReadOnly<OwnerType, PropertyType, UIElement>(getterName, changedCallback, valueCallback);
		}
		public static UIElementPropertyKey RegisterAttachedReadOnly<OwnerType, PropertyType>(string getterName, FrameworkElementPropertyFlags flags) {
			return RegisterAttachedReadOnly<OwnerType, PropertyType, UIElement>(getterName, new FrameworkElementPropertySettings<UIElement, PropertyType>(flags));
		}
		/// <summary>
		/// These narrow the element type for read-only attached properties and forward
		/// typeof(ElementType) to the Type-based RegisterAttachedReadOnly&lt;T&gt;.
		/// </summary>
		public static UIElementPropertyKey RegisterAttachedReadOnly<OwnerType, PropertyType, ElementType>(string getterName) where ElementType : UIElement {
			return RegisterAttachedReadOnly<PropertyType>(typeof(OwnerType), typeof(ElementType), getterName);
		}
		public static UIElementPropertyKey RegisterAttachedReadOnly<OwnerType, PropertyType, ElementType>(string getterName, PropertyType defaultValue) where ElementType : UIElement {
			return RegisterAttachedReadOnly<PropertyType>(typeof(OwnerType), typeof(ElementType), getterName, defaultValue);
		}
		public static UIElementPropertyKey RegisterAttachedReadOnly<OwnerType, PropertyType, ElementType>(string getterName, PropertyType defaultValue, FrameworkElementPropertyFlags flags) where ElementType : UIElement {
			return RegisterAttachedReadOnly<PropertyType>(typeof(OwnerType), typeof(ElementType), getterName, new FrameworkElementPropertySettings<ElementType, PropertyType>(flags) { DefaultValue = defaultValue });
		}
		public static UIElementPropertyKey RegisterAttachedReadOnly<OwnerType, PropertyType, ElementType>(string getterName, UIElementPropertySettings<ElementType, PropertyType> settings) where ElementType : UIElement {
			return RegisterAttachedReadOnly<PropertyType>(typeof(OwnerType), typeof(ElementType), getterName, settings);
		}
		public static UIElementPropertyKey RegisterAttachedReadOnly<OwnerType, PropertyType, ElementType>(string getterName, FrameworkElementPropertySettings<ElementType, PropertyType> settings) where ElementType : UIElement {
			return RegisterAttachedReadOnly<PropertyType>(typeof(OwnerType), typeof(ElementType), getterName, settings);
		}
		public static UIElementPropertyKey RegisterAttachedReadOnly<OwnerType, PropertyType, ElementType>(string getterName, UIElementPropertyChangedCallback<ElementType, PropertyType> changedCallback) where ElementType : UIElement {
			return RegisterAttachedReadOnly<PropertyType>(typeof(OwnerType), typeof(ElementType), getterName, new UIElementPropertySettings<ElementType, PropertyType> { ChangedCallback = changedCallback });
		}
		public static UIElementPropertyKey RegisterAttachedReadOnly<OwnerType, PropertyType, ElementType>(string getterName, UIElementPropertyChangedCallback<ElementType, PropertyType> changedCallback, UIElementPropertyValueCallback<ElementType, PropertyType> valueCallback) where ElementType : UIElement {
			return RegisterAttachedReadOnly<PropertyType>(typeof(OwnerType), typeof(ElementType), getterName, new UIElementPropertySettings<ElementType, PropertyType> { ChangedCallback = changedCallback, ValueCallback = valueCallback });
		}
		public static UIElementPropertyKey RegisterAttachedReadOnly<OwnerType, PropertyType, ElementType>(string getterName, FrameworkElementPropertyFlags flags) where ElementType : UIElement {
			return RegisterAttachedReadOnly<PropertyType>(typeof(OwnerType), typeof(ElementType), getterName, new FrameworkElementPropertySettings<ElementType, PropertyType>(flags));
		}
		/// <summary>
		/// The string helpers register a property of type string. Most of them set StringValidation
		/// as the ValidateCallback and use string.Empty as the default when the caller gives none.
		/// </summary>
		public static UIElementProperty RegisterString<OwnerType>(string propertyName) where OwnerType : UIElement {
			return RegisterString(typeof(OwnerType), propertyName);
		}
		/// <summary>
		/// This overload keeps the caller's defaultValue instead of string.Empty, and still
		/// attaches StringValidation.
		/// </summary>
		public static UIElementProperty RegisterString<OwnerType>(string propertyName, string defaultValue) where OwnerType : UIElement {
			return Register<OwnerType, string>(propertyName, new UIElementPropertySettings<OwnerType, string> { ValidateCallback = UIElementPropertySettings<OwnerType, string>.StringValidation, DefaultValue = defaultValue });
		}
		public static UIElementProperty RegisterString<OwnerType>(string propertyName, UIElementPropertyChangedCallback<OwnerType, string> changedCallback) where OwnerType : UIElement {
			return Register<OwnerType, string>(propertyName, new UIElementPropertySettings<OwnerType, string> { ChangedCallback = changedCallback, ValidateCallback = UIElementPropertySettings<OwnerType, string>.StringValidation, DefaultValue = string.Empty });
		}
		public static UIElementProperty RegisterString<OwnerType>(string propertyName, UIElementPropertyChangedCallback<OwnerType, string> changedCallback, FrameworkElementPropertyFlags flags) where OwnerType : UIElement {
			return Register<OwnerType, string>(propertyName, new FrameworkElementPropertySettings<OwnerType, string>(flags) { ChangedCallback = changedCallback, ValidateCallback = UIElementPropertySettings<OwnerType, string>.StringValidation, DefaultValue = string.Empty });
		}
		/// <summary>
		/// This overload sets only the flags and an empty default; it assigns no ValidateCallback.
		/// </summary>
		public static UIElementProperty RegisterString<OwnerType>(string propertyName, FrameworkElementPropertyFlags flags) where OwnerType : UIElement {
			return Register<OwnerType, string>(propertyName, new FrameworkElementPropertySettings<OwnerType, string>(flags) { DefaultValue = string.Empty });
		}
		/// <summary>
		/// This forwards to the Type-based RegisterReadOnlyString, which uses non-generic settings
		/// with StringValidation and an empty default.
		/// </summary>
		public static UIElementPropertyKey RegisterReadOnlyString<OwnerType>(string propertyName) where OwnerType : UIElement {
			return RegisterReadOnlyString(typeof(OwnerType), propertyName);
		}
		public static UIElementPropertyKey RegisterReadOnlyString<OwnerType>(string propertyName, UIElementPropertyChangedCallback<OwnerType, string> changedCallback) where OwnerType : UIElement {
			return RegisterReadOnly<OwnerType, string>(propertyName, new UIElementPropertySettings<OwnerType, string> { ChangedCallback = changedCallback, ValidateCallback = UIElementPropertySettings<OwnerType, string>.StringValidation, DefaultValue = string.Empty });
		}
		public static UIElementPropertyKey RegisterReadOnlyString<OwnerType>(string propertyName, UIElementPropertyChangedCallback<OwnerType, string> changedCallback, FrameworkElementPropertyFlags flags) where OwnerType : UIElement {
			return RegisterReadOnly<OwnerType, string>(propertyName, new FrameworkElementPropertySettings<OwnerType, string>(flags) { ChangedCallback = changedCallback, ValidateCallback = UIElementPropertySettings<OwnerType, string>.StringValidation, DefaultValue = string.Empty });
		}
		public static UIElementPropertyKey RegisterReadOnlyString<OwnerType>(string propertyName, FrameworkElementPropertyFlags flags) where OwnerType : UIElement {
			return RegisterReadOnly<OwnerType, string>(propertyName, new FrameworkElementPropertySettings<OwnerType, string>(flags) { ValidateCallback = UIElementPropertySettings<OwnerType, string>.StringValidation, DefaultValue = string.Empty });
		}
		/// <summary>
		/// These attached string variants use UIElement as the element type and forward to the
		/// two-type-argument forms below.
		/// </summary>
		public static UIElementProperty RegisterAttachedString<OwnerType>(string getterName) {
			return RegisterAttachedString<OwnerType, UIElement>(getterName);
		}
		public static UIElementProperty RegisterAttachedString<OwnerType>(string getterName, UIElementPropertyChangedCallback<UIElement, string> changedCallback) {
			return RegisterAttachedString<OwnerType, UIElement>(getterName, changedCallback);
		}
		public static UIElementProperty RegisterAttachedString<OwnerType>(string getterName, UIElementPropertyChangedCallback<UIElement, string> changedCallback, FrameworkElementPropertyFlags flags) {
			return RegisterAttachedString<OwnerType, UIElement>(getterName, changedCallback, flags);
		}
		public static UIElementProperty RegisterAttachedString<OwnerType>(string getterName, FrameworkElementPropertyFlags flags) where OwnerType : UIElement {
			return RegisterAttachedString<OwnerType, UIElement>(getterName, flags);
		}
		/// <summary>
		/// This forwards to the non-generic RegisterAttachedString, which passes untyped
		/// UIElementPropertySettings.
		/// </summary>
		public static UIElementProperty RegisterAttachedString<OwnerType, ElementType>(string getterName) where ElementType : UIElement {
			return RegisterAttachedString(typeof(OwnerType), typeof(ElementType), getterName);
		}
		/// <summary>
		/// The settings are built here with ElementType-typed callbacks, StringValidation and an
		/// empty default, then passed to RegisterAttached&lt;OwnerType, string, ElementType&gt;.
		/// </summary>
		public static UIElementProperty RegisterAttachedString<OwnerType, ElementType>(string getterName, UIElementPropertyChangedCallback<ElementType, string> changedCallback) where ElementType : UIElement {
			return RegisterAttached<OwnerType, string, ElementType>(getterName, new UIElementPropertySettings<ElementType, string> { ChangedCallback = changedCallback, ValidateCallback = UIElementPropertySettings<ElementType, string>.StringValidation, DefaultValue = string.Empty });
		}
		public static UIElementProperty RegisterAttachedString<OwnerType, ElementType>(string getterName, UIElementPropertyChangedCallback<ElementType, string> changedCallback, FrameworkElementPropertyFlags flags) where ElementType : UIElement {
			return RegisterAttached<OwnerType, string, ElementType>(getterName, new FrameworkElementPropertySettings<ElementType, string>(flags) { ChangedCallback = changedCallback, ValidateCallback = UIElementPropertySettings<ElementType, string>.StringValidation, DefaultValue = string.Empty });
		}
		public static UIElementProperty RegisterAttachedString<OwnerType, ElementType>(string getterName, FrameworkElementPropertyFlags flags) where ElementType : UIElement {
			return RegisterAttached<OwnerType, string, ElementType>(getterName, new FrameworkElementPropertySettings<ElementType, string>(flags) { ValidateCallback = UIElementPropertySettings<ElementType, string>.StringValidation, DefaultValue = string.Empty });
		}
		/// <summary>
		/// These are read-only attached string variants that default the element type to UIElement.
		/// </summary>
		public static UIElementPropertyKey RegisterAttachedReadOnlyString<OwnerType>(string getterName) {
			return RegisterAttachedReadOnlyString<OwnerType, UIElement>(getterName);
		}
		public static UIElementPropertyKey RegisterAttachedReadOnlyString<OwnerType>(string getterName, UIElementPropertyChangedCallback<UIElement, string> changedCallback) {
			return RegisterAttachedReadOnlyString<OwnerType, UIElement>(getterName, changedCallback);
		}
		public static UIElementPropertyKey RegisterAttachedReadOnlyString<OwnerType>(string getterName, UIElementPropertyChangedCallback<UIElement, string> changedCallback, FrameworkElementPropertyFlags flags) {
			return RegisterAttachedReadOnlyString<OwnerType, UIElement>(getterName, changedCallback, flags);
		}
		public static UIElementPropertyKey RegisterAttachedReadOnlyString<OwnerType>(string getterName, FrameworkElementPropertyFlags flags) where OwnerType : UIElement {
			return RegisterAttachedReadOnlyString<OwnerType, UIElement>(getterName, flags);
		}
		/// <summary>
		/// These narrow the element type. The two-type-argument form forwards to the Type-based
		/// RegisterAttachedReadOnlyString, and the forms with callbacks or flags build typed
		/// settings.
		/// </summary>
		public static UIElementPropertyKey RegisterAttachedReadOnlyString<OwnerType, ElementType>(string getterName) where ElementType : UIElement {
			return RegisterAttachedReadOnlyString(typeof(OwnerType), typeof(ElementType), getterName);
		}
		public static UIElementPropertyKey RegisterAttachedReadOnlyString<OwnerType, ElementType>(string getterName, UIElementPropertyChangedCallback<ElementType, string> changedCallback) where ElementType : UIElement {
			return RegisterAttachedReadOnly<OwnerType, string, ElementType>(getterName, new UIElementPropertySettings<ElementType, string> { ChangedCallback = changedCallback, ValidateCallback = UIElementPropertySettings<ElementType, string>.StringValidation, DefaultValue = string.Empty });
		}
		public static UIElementPropertyKey RegisterAttachedReadOnlyString<OwnerType, ElementType>(string getterName, UIElementPropertyChangedCallback<ElementType, string> changedCallback, FrameworkElementPropertyFlags flags) where ElementType : UIElement {
			return RegisterAttachedReadOnly<OwnerType, string, ElementType>(getterName, new FrameworkElementPropertySettings<ElementType, string>(flags) { ChangedCallback = changedCallback, ValidateCallback = UIElementPropertySettings<ElementType, string>.StringValidation, DefaultValue = string.Empty });
		}
		public static UIElementPropertyKey RegisterAttachedReadOnlyString<OwnerType, ElementType>(string getterName, FrameworkElementPropertyFlags flags) where ElementType : UIElement {
			return RegisterAttachedReadOnly<OwnerType, string, ElementType>(getterName, new FrameworkElementPropertySettings<ElementType, string>(flags) { ValidateCallback = UIElementPropertySettings<ElementType, string>.StringValidation, DefaultValue = string.Empty });
		}
		/// <summary>
		/// In the Type-based layer, T only supplies typeof(T) as PropertyType, and the settings are
		/// the non-generic kind. For example, Register&lt;int&gt;(typeof(Foo), "Size", 5) yields
		/// PropertyType int with a boxed 5 as DefaultValue.
		/// </summary>
		public static UIElementProperty Register<T>(Type ownerType, string propertyName) {
			return Register<T>(ownerType, propertyName, new UIElementPropertySettings());
		}
		public static UIElementProperty Register<T>(Type ownerType, string propertyName, T defaultValue) {
			return Register<T>(ownerType, propertyName, new UIElementPropertySettings { DefaultValue = defaultValue });
		}
		/// <summary>
		/// Every non-attached Register overload reaches the core method through this call.
		/// </summary>
		public static UIElementProperty Register<T>(Type ownerType, string propertyName, UIElementPropertySettings settings) {
			return Register(ownerType, typeof(T), propertyName, settings);
		}
		public static UIElementProperty Register<T>(Type ownerType, string propertyName, UIElementPropertyChangedCallback changedCallback) {
			return Register<T>(ownerType, propertyName, new UIElementPropertySettings { ChangedCallback = changedCallback });
		}
		public static UIElementProperty Register<T>(Type ownerType, string propertyName, UIElementPropertyChangedCallback changedCallback, UIElementPropertyValueCallback valueCallback) {
			return Register<T>(ownerType, propertyName, new UIElementPropertySettings { ChangedCallback = changedCallback, ValueCallback = valueCallback });
		}
		/// <summary>
		/// These read-only Type-based forms build the same settings as the Register&lt;T&gt; forms
		/// and end in the core RegisterReadOnly.
		/// </summary>
		public static UIElementPropertyKey RegisterReadOnly<T>(Type ownerType, string propertyName) {
			return RegisterReadOnly<T>(ownerType, propertyName, new UIElementPropertySettings());
		}
		public static UIElementPropertyKey RegisterReadOnly<T>(Type ownerType, string propertyName, T defaultValue) {
			return RegisterReadOnly<T>(ownerType, propertyName, new UIElementPropertySettings { DefaultValue = defaultValue });
		}
		public static UIElementPropertyKey RegisterReadOnly<T>(Type ownerType, string propertyName, UIElementPropertySettings settings) {
			return RegisterReadOnly(ownerType, typeof(T), propertyName, settings);
		}
		public static UIElementPropertyKey RegisterReadOnly<T>(Type ownerType, string propertyName, UIElementPropertyChangedCallback changedCallback) {
			return RegisterReadOnly<T>(ownerType, propertyName, new UIElementPropertySettings { ChangedCallback = changedCallback });
		}
		public static UIElementPropertyKey RegisterReadOnly<T>(Type ownerType, string propertyName, UIElementPropertyChangedCallback changedCallback, UIElementPropertyValueCallback valueCallback) {
			return RegisterReadOnly<T>(ownerType, propertyName, new UIElementPropertySettings { ChangedCallback = changedCallback, ValueCallback = valueCallback });
		}
		/// <summary>
		/// In the Type-based attached forms, elementType is passed through unchecked and validated
		/// later by the core RegisterAttached.
		/// </summary>
		public static UIElementProperty RegisterAttached<T>(Type ownerType, Type elementType, string getterName) {
			return RegisterAttached<T>(ownerType, elementType, getterName, new UIElementPropertySettings());
		}
		public static UIElementProperty RegisterAttached<T>(Type ownerType, Type elementType, string getterName, T defaultValue) {
			return RegisterAttached<T>(ownerType, elementType, getterName, new UIElementPropertySettings { DefaultValue = defaultValue });
		}
		/// <summary>
		/// Every attached registration path reaches the core RegisterAttached through this call or
		/// the read-only one below.
		/// </summary>
		public static UIElementProperty RegisterAttached<T>(Type ownerType, Type elementType, string getterName, UIElementPropertySettings settings) {
			return RegisterAttached(ownerType, typeof(T), elementType, getterName, settings);
		}
		public static UIElementProperty RegisterAttached<T>(Type ownerType, Type elementType, string getterName, UIElementPropertyChangedCallback changedCallback) {
			return RegisterAttached<T>(ownerType, elementType, getterName, new UIElementPropertySettings { ChangedCallback = changedCallback });
		}
		public static UIElementProperty RegisterAttached<T>(Type ownerType, Type elementType, string getterName, UIElementPropertyChangedCallback changedCallback, UIElementPropertyValueCallback valueCallback) {
			return RegisterAttached<T>(ownerType, elementType, getterName, new UIElementPropertySettings { ChangedCallback = changedCallback, ValueCallback = valueCallback });
		}
		public static UIElementPropertyKey RegisterAttachedReadOnly<T>(Type ownerType, Type elementType, string getterName) {
			return RegisterAttachedReadOnly<T>(ownerType, elementType, getterName, new UIElementPropertySettings());
		}
		public static UIElementPropertyKey RegisterAttachedReadOnly<T>(Type ownerType, Type elementType, string getterName, T defaultValue) {
			return RegisterAttachedReadOnly<T>(ownerType, elementType, getterName, new UIElementPropertySettings { DefaultValue = defaultValue });
		}
		public static UIElementPropertyKey RegisterAttachedReadOnly<T>(Type ownerType, Type elementType, string getterName, UIElementPropertySettings settings) {
			return RegisterAttachedReadOnly(ownerType, typeof(T), elementType, getterName, settings);
		}
		public static UIElementPropertyKey RegisterAttachedReadOnly<T>(Type ownerType, Type elementType, string getterName, UIElementPropertyChangedCallback changedCallback) {
			return RegisterAttachedReadOnly<T>(ownerType, elementType, getterName, new UIElementPropertySettings { ChangedCallback = changedCallback });
		}
		public static UIElementPropertyKey RegisterAttachedReadOnly<T>(Type ownerType, Type elementType, string getterName, UIElementPropertyChangedCallback changedCallback, UIElementPropertyValueCallback valueCallback) {
			return RegisterAttachedReadOnly<T>(ownerType, elementType, getterName, new UIElementPropertySettings { ChangedCallback = changedCallback, ValueCallback = valueCallback });
		}
		/// <summary>
		/// The non-generic string forms set StringValidation and string.Empty on untyped settings.
		/// The flags variants use FrameworkElementPropertySettings instead.
		/// </summary>
		public static UIElementProperty RegisterString(Type ownerType, string propertyName) {
			return Register<string>(ownerType, propertyName, new UIElementPropertySettings { ValidateCallback = UIElementPropertySettings.StringValidation, DefaultValue = string.Empty });
		}
		public static UIElementProperty RegisterString(Type ownerType, string propertyName, UIElementPropertyChangedCallback changedCallback) {
			return Register<string>(ownerType, propertyName, new UIElementPropertySettings { ChangedCallback = changedCallback, ValidateCallback = UIElementPropertySettings.StringValidation, DefaultValue = string.Empty });
		}
		public static UIElementProperty RegisterString(Type ownerType, string propertyName, UIElementPropertyChangedCallback changedCallback, FrameworkElementPropertyFlags flags) {
			return Register<string>(ownerType, propertyName, new FrameworkElementPropertySettings(flags) { ChangedCallback = changedCallback, ValidateCallback = UIElementPropertySettings.StringValidation, DefaultValue = string.Empty });
		}
		public static UIElementProperty RegisterString(Type ownerType, string propertyName, FrameworkElementPropertyFlags flags) {
			return Register<string>(ownerType, propertyName, new FrameworkElementPropertySettings(flags) { ValidateCallback = UIElementPropertySettings.StringValidation, DefaultValue = string.Empty });
		}
		/// <summary>
		/// These are read-only string forms, and they end in RegisterReadOnly&lt;string&gt;.
		/// </summary>
		public static UIElementPropertyKey RegisterReadOnlyString(Type ownerType, string propertyName) {
			return RegisterReadOnly<string>(ownerType, propertyName, new UIElementPropertySettings { ValidateCallback = UIElementPropertySettings.StringValidation, DefaultValue = string.Empty });
		}
		public static UIElementPropertyKey RegisterReadOnlyString(Type ownerType, string propertyName, UIElementPropertyChangedCallback changedCallback) {
			return RegisterReadOnly<string>(ownerType, propertyName, new UIElementPropertySettings { ChangedCallback = changedCallback, ValidateCallback = UIElementPropertySettings.StringValidation, DefaultValue = string.Empty });
		}
		public static UIElementPropertyKey RegisterReadOnlyString(Type ownerType, string propertyName, UIElementPropertyChangedCallback changedCallback, FrameworkElementPropertyFlags flags) {
			return RegisterReadOnly<string>(ownerType, propertyName, new FrameworkElementPropertySettings(flags) { ChangedCallback = changedCallback, ValidateCallback = UIElementPropertySettings.StringValidation, DefaultValue = string.Empty });
		}
		public static UIElementPropertyKey RegisterReadOnlyString(Type ownerType, string propertyName, FrameworkElementPropertyFlags flags) {
			return RegisterReadOnly<string>(ownerType, propertyName, new FrameworkElementPropertySettings(flags) { ValidateCallback = UIElementPropertySettings.StringValidation, DefaultValue = string.Empty });
		}
		/// <summary>
		/// These attached string forms end in RegisterAttached&lt;string&gt;, so elementType is
		/// validated there.
		/// </summary>
		public static UIElementProperty RegisterAttachedString(Type ownerType, Type elementType, string getterName) {
			return RegisterAttached<string>(ownerType, elementType, getterName, new UIElementPropertySettings { ValidateCallback = UIElementPropertySettings.StringValidation, DefaultValue = string.Empty });
		}
		public static UIElementProperty RegisterAttachedString(Type ownerType, Type elementType, string getterName, UIElementPropertyChangedCallback changedCallback) {
			return RegisterAttached<string>(ownerType, elementType, getterName, new UIElementPropertySettings { ChangedCallback = changedCallback, ValidateCallback = UIElementPropertySettings.StringValidation, DefaultValue = string.Empty });
		}
		public static UIElementProperty RegisterAttachedString(Type ownerType, Type elementType, string getterName, UIElementPropertyChangedCallback changedCallback, FrameworkElementPropertyFlags flags) {
			return RegisterAttached<string>(ownerType, elementType, getterName, new FrameworkElementPropertySettings(flags) { ChangedCallback = changedCallback, ValidateCallback = UIElementPropertySettings.StringValidation, DefaultValue = string.Empty });
		}
		public static UIElementProperty RegisterAttachedString(Type ownerType, Type elementType, string getterName, FrameworkElementPropertyFlags flags) {
			return RegisterAttached<string>(ownerType, elementType, getterName, new FrameworkElementPropertySettings(flags) { ValidateCallback = UIElementPropertySettings.StringValidation, DefaultValue = string.Empty });
		}
		/// <summary>
		/// These read-only attached string forms end in RegisterAttachedReadOnly&lt;string&gt;.
		/// </summary>
		public static UIElementPropertyKey RegisterAttachedReadOnlyString(Type ownerType, Type elementType, string getterName) {
			return RegisterAttachedReadOnly<string>(ownerType, elementType, getterName, new UIElementPropertySettings { ValidateCallback = UIElementPropertySettings.StringValidation, DefaultValue = string.Empty });
		}
		public static UIElementPropertyKey RegisterAttachedReadOnlyString(Type ownerType, Type elementType, string getterName, UIElementPropertyChangedCallback changedCallback) {
			return RegisterAttachedReadOnly<string>(ownerType, elementType, getterName, new UIElementPropertySettings { ChangedCallback = changedCallback, ValidateCallback = UIElementPropertySettings.StringValidation, DefaultValue = string.Empty });
		}
		public static UIElementPropertyKey RegisterAttachedReadOnlyString(Type ownerType, Type elementType, string getterName, UIElementPropertyChangedCallback changedCallback, FrameworkElementPropertyFlags flags) {
			return RegisterAttachedReadOnly<string>(ownerType, elementType, getterName, new FrameworkElementPropertySettings(flags) { ChangedCallback = changedCallback, ValidateCallback = UIElementPropertySettings.StringValidation, DefaultValue = string.Empty });
		}
		public static UIElementPropertyKey RegisterAttachedReadOnlyString(Type ownerType, Type elementType, string getterName, FrameworkElementPropertyFlags flags) {
			return RegisterAttachedReadOnly<string>(ownerType, elementType, getterName, new FrameworkElementPropertySettings(flags) { ValidateCallback = UIElementPropertySettings.StringValidation, DefaultValue = string.Empty });
		}

		/// <summary>
		/// The constructor is protected, so instances come only from the static Register methods.
		/// The settings are stored under elementType ?? ownerType, which equals ElementType. Attach
		/// is called after the settings are stored.
		/// </summary>
		protected UIElementProperty(Type ownerType, Type propertyType, Type elementType, string propertyName, UIElementPropertySettings settings) {
			OwnerType = ownerType;
			PropertyType = propertyType;
			Name = propertyName;
			this.elementType = elementType;
			settingsByType.Add(elementType ?? ownerType, settings);
			settings.Attach(this);
		}

		/// <summary>
		/// For an attached property, Name already contains the namespace and owner, so this returns
		/// text like "(App:Foo.GetRow)". A regular property gives the owner's full name plus its
		/// name, such as "App.Foo.Width".
		/// </summary>
		public override string ToString() {
			if(IsAttached) {
				return "(" + Name + ")";
			} else {
				return OwnerType.FullName + "." + Name;
			}
		}

		/// <summary>
		/// This is the core registration for non-attached properties. Its checks run in order, so a
		/// null owner is reported before a bad name. The property name must be non-null and
		/// non-empty, and settings must be non-null.
		/// </summary>
		public static UIElementProperty Register(Type ownerType, Type propertyType, string propertyName, UIElementPropertySettings settings) {
			if(ownerType == null)
				throw new ArgumentNullException("ownerType");
			if(propertyType == null)
				throw new ArgumentNullException("propertyType");
			if(propertyName == null)
				throw new ArgumentNullException("propertyName");
			if(propertyName == string.Empty)
				throw new ArgumentException("An empty string is not allowed.", "propertyName");
			if(settings == null)
				throw new ArgumentNullException("settings");
			// The owner's collection is created on first use, so a type with no registrations has
			// no entry, and lookups skip it.
			if(!propertiesByType.ContainsKey(ownerType))
				propertiesByType.Add(ownerType, new UIElementPropertyCollection(ownerType));
			var properties = propertiesByType[ownerType];
			// Passing null as elementType is what marks the property as non-attached, for
			// IsAttached, ToString and slot counting.
			var property = new UIElementProperty(ownerType, propertyType, null, propertyName, settings);
			properties.Add(property);
			return property;
		}
		/// <summary>
		/// This registers the property normally and then creates the key that refers to it. Storing
		/// the key in the field makes IsReadOnly true, and Key returns this same object.
		/// </summary>
		public static UIElementPropertyKey RegisterReadOnly(Type ownerType, Type propertyType, string propertyName, UIElementPropertySettings settings) {
			var property = Register(ownerType, propertyType, propertyName, settings);
			property.key = new UIElementPropertyKey(property);
			return property.key;
		}
		/// <summary>
		/// This is the core registration for attached properties. The element type must be
		/// UIElement or a subclass, and the getter name must start with "Get". Only this path adds
		/// to the name table, so GetAttachedProperty never finds non-attached properties.
		/// </summary>
		public static UIElementProperty RegisterAttached(Type ownerType, Type propertyType, Type elementType, string getterName, UIElementPropertySettings settings) {
			if(ownerType == null)
				throw new ArgumentNullException("ownerType");
			if(propertyType == null)
				throw new ArgumentNullException("propertyType");
			if(elementType == null)
				throw new ArgumentNullException("elementType");
			if(typeof(UIElement).IsAssignableFrom(elementType) == false)
				throw new ArgumentException(string.Format("invalide type: '{0}'", elementType), "elementType");
			if(getterName == null)
				throw new ArgumentNullException("getterName");
			if(getterName.StartsWith("Get") == false)
				throw new ArgumentException("attached property name must start with 'Get'.", "getterName");
			if(settings == null)
				throw new ArgumentNullException("settings");
			if(!propertiesByType.ContainsKey(ownerType))
				propertiesByType.Add(ownerType, new UIElementPropertyCollection(ownerType));
			var properties = propertiesByType[ownerType];
			// The stored name combines namespace, owner name and getter, keeping the "Get" prefix.
			// For owner type Foo in namespace App with getter "GetRow", the name is
			// "App:Foo.GetRow".
			var property = new UIElementProperty(ownerType, propertyType, elementType, ownerType.Namespace + ":" + ownerType.Name + "." + getterName, settings);
			properties.Add(property);
			attachedPropertyByName.Add(property.Name, property);
			return property;
		}
		/// <summary>
		/// This works like RegisterReadOnly, but over RegisterAttached, so the resulting property
		/// is both attached and read-only.
		/// </summary>
		public static UIElementPropertyKey RegisterAttachedReadOnly(Type ownerType, Type propertyType, Type elementType, string getterName, UIElementPropertySettings settings) {
			var property = RegisterAttached(ownerType, propertyType, elementType, getterName, settings);
			property.key = new UIElementPropertyKey(property);
			return property.key;
		}
		/// <summary>
		/// This adds element-specific settings to an attached property and throws unless IsAttached
		/// is true. The type must be ElementType or derive from it, and each type can be overridden
		/// only once. A null settings argument is checked after the duplicate test.
		/// </summary>
		public void AddAttachedOverride(Type elementType, UIElementPropertySettings settings) {
			if(IsAttached == false)
				throw new InvalidOperationException(string.Format("Property '{0}' is '{1}' != '{2}', so Method '{3}' cannot be executed.", this, "IsAttached", true, "AddAttachedOverride"));
			if(elementType == null)
				throw new ArgumentNullException("elementType");
			if(ElementType.IsAssignableFrom(elementType) == false)
				throw new ArgumentException(string.Format("Type '{0}' must be a derived class of '{1}'", elementType, ElementType), "elementType");
			if(settingsByType.ContainsKey(elementType))
				throw new ArgumentException(string.Format("Property '{0}' 에 이미 타입 '{1}' 의 오버라이드가 추가되었습니다.", this, elementType), "elementType");
			if(settings == null)
				throw new ArgumentNullException("settings");
			// Attach runs before the settings are stored, the reverse of the constructor's order.
			settings.Attach(this);
			settingsByType.Add(elementType, settings);
			// This walks up from the new type's base and links each declared settings object as
			// Parent of the previous one. For example, if Base and Mid already have settings and
			// Leaf derives from Mid, then Leaf.Parent becomes Mid and Mid.Parent is set to Base.
			var baseType = elementType.BaseType;
			var childSettings = settings;
			while(baseType != null) {
				if(settingsByType.ContainsKey(baseType)) {
					var baseSettings = settingsByType[baseType];
					childSettings.Parent = baseSettings;
					childSettings = baseSettings;
				}
				baseType = baseType.BaseType;
			}
			// The keys are copied with ToArray because removing from a Dictionary while
			// enumerating its Keys throws InvalidOperationException. Entries for the new type and
			// its subclasses are dropped, so the next GetSettings call resolves them to the new
			// settings.
			foreach(var overriddenType in overrideByType.Keys.ToArray()) {
				if(elementType.IsAssignableFrom(overriddenType))
					overrideByType.Remove(overriddenType);
			}
		}
		/// <summary>
		/// This is the non-attached counterpart of AddAttachedOverride. It throws for attached
		/// properties and requires a type that is OwnerType or derives from it. The steps that
		/// follow are otherwise the same.
		/// </summary>
		public void AddOverride(Type ownerType, UIElementPropertySettings settings) {
			if(IsAttached)
				throw new InvalidOperationException(string.Format("Property '{0}' is '{1}' == '{2}', so Method '{3}' cannot be executed.", this, "IsAttached", true, "AddOverride"));
			if(ownerType == null)
				throw new ArgumentNullException("ownerType");
			if(OwnerType.IsAssignableFrom(ownerType) == false)
				throw new ArgumentException(string.Format("'{0}' must be a derived class of '{1}'", ownerType, OwnerType), "ownerType");
			if(settingsByType.ContainsKey(ownerType))
				throw new ArgumentException(string.Format("Property '{0}' 에 이미 타입 '{1}' 의 오버라이드가 추가되었습니다.", this, ownerType), "ownerType");
			if(settings == null)
				throw new ArgumentNullException("settings");
			settings.Attach(this);
			settingsByType.Add(ownerType, settings);
			// This uses the same base-walk as the attached case to chain Parent links through
			// every ancestor that has its own settings.
			var baseType = ownerType.BaseType;
			var childSettings = settings;
			while(baseType != null) {
				if(settingsByType.ContainsKey(baseType)) {
					var baseSettings = settingsByType[baseType];
					childSettings.Parent = baseSettings;
					childSettings = baseSettings;
				}
				baseType = baseType.BaseType;
			}
			// The cached resolutions for ownerType and its subclasses are cleared, while unrelated
			// types keep their cached settings.
			foreach(var overriddenType in overrideByType.Keys.ToArray()) {
				if(ownerType.IsAssignableFrom(overriddenType))
					overrideByType.Remove(overriddenType);
			}
		}
		/// <summary>
		/// This returns false instead of throwing. A non-null value must have a runtime type
		/// assignable to PropertyType, with no numeric widening: a long fails for an int property.
		/// A null value passes unless PropertyType is a non-nullable value type, so null fails for
		/// int but passes for int? or string.
		/// </summary>
		public bool Verify(object value) {
			var type = PropertyType;
			if(value != null) {
				if(type.IsAssignableFrom(value.GetType()) == false)
					return false;
			} else if(Nullable.GetUnderlyingType(type) == null && type.IsValueType)
				return false;
			return true;
		}
		/// <summary>
		/// This applies the same rules as Verify but throws an ArgumentException whose message
		/// lists the property, the types involved, and, for a FrameworkElement, the element and its
		/// DataContext. The element is used only to build that message.
		/// </summary>
		public void Validate(object value, UIElement element) {
			var type = PropertyType;
			if(value != null) {
				if(type.IsAssignableFrom(value.GetType()) == false) {
					var sb = new StringBuilder();
					sb.AppendLine(string.Format("Value '{0}' is not available for Property '{1}'.", value, FullName));
					sb.AppendLine(string.Format("  Property Type: '{0}'", PropertyType));
					sb.AppendLine(string.Format("  Value Type: '{0}'", value?.GetType()));
					if(element is FrameworkElement) {
						var fxElement = element as FrameworkElement;
						sb.AppendLine(string.Format("  {0}: '{1}'", nameof(FrameworkElement), fxElement));
						sb.AppendLine(string.Format("  {0}: '{1}'", nameof(fxElement.DataContext), fxElement.DataContext));
					}
					throw new ArgumentException(sb.ToString(), "value");
				}
			} else if(Nullable.GetUnderlyingType(type) == null && type.IsValueType) {
				var sb = new StringBuilder();
				sb.AppendLine("Property '" + FullName + "' 의 타입은 ValueType 이기 때문에 'null' 을(를) 사용할 수 없습니다.");
				sb.AppendLine(string.Format("  Property Type: '{0}'", PropertyType));
				if(element is FrameworkElement) {
					var fxElement = element as FrameworkElement;
					sb.AppendLine(string.Format("  {0}: '{1}'", nameof(FrameworkElement), fxElement));
					sb.AppendLine(string.Format("  {0}: '{1}'", nameof(fxElement.DataContext), fxElement.DataContext));
				}
				throw new ArgumentException(sb.ToString(), "value");
			}
		}

		public Type OwnerType { get; }
		public Type PropertyType { get; }
		public string Name { get; }
		/// <summary>
		/// For a non-attached property this is the owner type. That lets the constructor, the
		/// override checks and GetSettings treat both kinds through one key type.
		/// </summary>
		public Type ElementType {
			get {
				return elementType ?? OwnerType;
			}
		}
		/// <summary>
		/// Only RegisterAttached passes a non-null element type, so this is true only for attached
		/// properties.
		/// </summary>
		public bool IsAttached {
			get {
				return elementType != null;
			}
		}
		/// <summary>
		/// This is true only for properties created through RegisterReadOnly or
		/// RegisterAttachedReadOnly.
		/// </summary>
		public bool IsReadOnly {
			get {
				return key != null;
			}
		}
		/// <summary>
		/// This returns the ToString form, so attached properties appear in parentheses.
		/// </summary>
		public string AsSourcPath {
			get {
				return ToString();
			}
		}

		/// <summary>
		/// This resolves through GetSettings, so it throws the same ArgumentException for a type
		/// that cannot use this property.
		/// </summary>
		internal object GetDefaultValue(Type type) {
			return GetSettings(type).ActualDefaultValue;
		}
		/// <summary>
		/// This resolves the settings for a type by walking up from it to the nearest type with
		/// declared settings, then caches the result. For example, with settings only on Base,
		/// querying Derived walks Derived, then Base, and caches Derived with Base's settings. If
		/// the walk passes object and finds nothing, it throws because the type is not ElementType
		/// or a subclass.
		/// </summary>
		internal UIElementPropertySettings GetSettings(Type type) {
			if(!overrideByType.ContainsKey(type)) {
				var declaringType = type;
				while(declaringType != null && !settingsByType.ContainsKey(declaringType)) {
					declaringType = declaringType.BaseType;
				}
				if(declaringType == null)
					throw new ArgumentException(string.Format("'{0}' 에서 '{1}' 속성은 사용할 수 없습니다.", type.FullName, this), nameof(type));
				// Only successful resolutions are cached; a failed lookup throws before reaching
				// this point.
				overrideByType.Add(type, settingsByType[declaringType]);
			}
			return overrideByType[type];
		}

		/// <summary>
		/// This builds one PropertyData per slot. The length equals GetPropertyCount, so every
		/// Index that method assigns, from 0 up to the count minus 1, falls inside the array.
		/// </summary>
		internal static PropertyData[] CreateFields(Type ownerType) {
			var array = new PropertyData[GetPropertyCount(ownerType)];
			for(int i = 0; i < array.Length; i++) {
				array[i] = new PropertyData();
			}
			return array;
		}
		/// <summary>
		/// This counts the non-attached slots of a type and all its bases, numbering each
		/// property's Index along the way. A null type returns 0, which ends the recursion above
		/// object.
		/// </summary>
		internal static int GetPropertyCount(Type ownerType) {
			if(ownerType == null)
				return 0;
			if(!countByType.ContainsKey(ownerType)) {
				// .NET runs a type's static initializers only when a static member is first used, so
				// run them here: the properties they register must be counted before the fields exist.
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(ownerType.TypeHandle);
				// The base type is counted first, so a derived type's slots continue after its
				// base's. For example, if the base has two properties and the derived type
				// registers three, one of them attached, the two non-attached ones get indices 2
				// and 3 and the count is 4.
				int count = GetPropertyCount(ownerType.BaseType);
				if(propertiesByType.ContainsKey(ownerType)) {
					foreach(var property in propertiesByType[ownerType]) {
						// Attached properties are skipped, so they take no slot and keep Index -1.
						if(!property.IsAttached) {
							property.Index = count++;
						}
					}
				}
				// After this entry exists, properties registered later for the same type get no
				// Index and are not counted.
				countByType.Add(ownerType, count);
			}
			return countByType[ownerType];
		}

		/// <summary>
		/// This is a lazy iterator that yields a type's own non-attached properties first, then
		/// those of each base type. It stops before the type whose BaseType is null, so object is
		/// never inspected. Registrations made before enumeration starts are seen.
		/// </summary>
		internal static IEnumerable<UIElementProperty> GetProperties(Type ownerType) {
			var type = ownerType;
			while(type.BaseType != null) {
				if(propertiesByType.ContainsKey(type)) {
					var properties = propertiesByType[type];
					foreach(var property in properties) {
						if(!property.IsAttached) {
							yield return property;
						}
					}
				}
				type = type.BaseType;
			}
		}
		/// <summary>
		/// This looks up by the composed name built in RegisterAttached, such as "App:Foo.GetRow",
		/// and returns null if no match is found.
		/// </summary>
		internal static UIElementProperty GetAttachedProperty(string name) {
			if(attachedPropertyByName.ContainsKey(name))
				return attachedPropertyByName[name];
			return null;
		}
		/// <summary>
		/// This searches from the given type upward, so a name declared on a derived type is found
		/// before a same-named property on a base type. Attached properties sit in the same
		/// collections and are matched by their full composed name. It returns null when nothing
		/// matches before object is reached.
		/// </summary>
		internal static UIElementProperty GetProperty(Type ownerType, string name) {
			var type = ownerType;
			while(type.BaseType != null) {
				if(propertiesByType.ContainsKey(type)) {
					var properties = propertiesByType[type];
					if(properties.Contains(name))
						return properties[name];
				}
				type = type.BaseType;
			}
			return null;
		}

		/// <summary>
		/// For attached properties, the owner's full name is prefixed to a Name that already
		/// includes namespace and owner. Owner App.Foo with getter GetRow gives
		/// "(App.Foo.App:Foo.GetRow)". Validate uses this form in its messages.
		/// </summary>
		internal string FullName {
			get {
				if(IsAttached) {
					return "(" + OwnerType.FullName + "." + Name + ")";
				}
				return OwnerType.FullName + "." + Name;
			}
		}
		/// <summary>
		/// This returns null for properties registered without a read-only method.
		/// </summary>
		internal UIElementPropertyKey Key {
			get {
				return key;
			}
		}
	}
}

/*
 * Stores per-instance property values for UI elements and raises change notifications for them.
 * Each property owns a PropertyData slot: ordinary properties are indexed by property.Index, and
 * attached ones are created on demand in a dictionary. A slot holds a core value, a local value,
 * an ordered setter list, and the computed current and final values. Writes funnel into
 * UpdateFinalValue, which maps DBNull to the property's default for this element type, runs the
 * value and validate callbacks, and fires the changed callback and PropertyChanged only when the
 * final value differs. Properties with a Key accept writes only through their UIElementPropertyKey
 * or a write-only binding. A separate collection stores event handlers together with a flag for
 * handled events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zenrovik.UModeler.UI.Data;
using NullValue = System.DBNull;

namespace Zenrovik.UModeler.UI
{
    /// <summary>
    /// Stores handlers as (handler, handledEventsToo) pairs in insertion order. Typed and untyped
    /// handlers share one list as plain objects and are told apart by a type test at invoke time.
    /// </summary>
    internal class UIElementEventHandlerCollection : IEnumerable<object>
    {
        private readonly List<(object, bool)> handlers = new List<(object, bool)>();

        /// <summary>
        /// Untyped handlers added this way are skipped once an event is marked handled.
        /// </summary>
        public void Add(UIElementEventHandler handler)
        {
            this.Add(handler, false);
        }

        public void Add(UIElementEventHandler handler, bool handledEventsToo)
        {
            // There is no duplicate check, so adding the same delegate twice makes it run twice
            // per Invoke.
            this.handlers.Add((handler, handledEventsToo));
        }

        public void Add<T>(UIElementEventHandler<T> handler) where T : UIElementEventArgs
        {
            this.Add(handler, false);
        }

        public void Add<T>(UIElementEventHandler<T> handler, bool handledEventsToo) where T : UIElementEventArgs
        {
            this.handlers.Add((handler, handledEventsToo));
        }

        /// <summary>
        /// Drops every entry equal to the handler, so a delegate added twice goes in one call; the
        /// handledEventsToo flag plays no part.
        /// </summary>
        public void Remove(UIElementEventHandler handler)
        {
            // Walks backwards so RemoveAt doesn't shift unvisited entries; walking forward would
            // skip the item after each removal.
            for (var i = this.handlers.Count - 1; i >= 0; i--)
            {
                if (Equals(this.handlers[i].Item1, handler))
                {
                    this.handlers.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Same backward sweep as the untyped overload.
        /// </summary>
        public void Remove<T>(UIElementEventHandler<T> handler) where T : UIElementEventArgs
        {
            for (var i = this.handlers.Count - 1; i >= 0; i--)
            {
                if (Equals(this.handlers[i].Item1, handler))
                {
                    this.handlers.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Runs handlers in insertion order and re-reads Handled before each one, so a handler that
        /// sets it stops every later handler registered without handledEventsToo. Example: with
        /// [A(false), B(true), C(false)] where A sets Handled, only A and B run.
        /// </summary>
        public void Invoke<T>(UIElement element, T args) where T : UIElementEventArgs
        {
            // This enumerates the live list, so a handler that adds to or removes from this
            // collection during Invoke makes the List enumerator throw InvalidOperationException.
            foreach (var (handler, handledEventsToo) in this.handlers)
            {
                if (!handledEventsToo && args.Handled)
                {
                    continue;
                }

                // Untyped handlers are tested first and accept any args type.
                if (handler is UIElementEventHandler basicHandler)
                {
                    basicHandler.Invoke(element, args);
                }
                else if (handler is UIElementEventHandler<T> typedHandler)
                {
                    // Only a handler typed for exactly T matches here, because the delegate type
                    // isn't variant; a handler for a base args type falls through to the warning.
                    typedHandler.Invoke(element, args);
                }
                else
                {
                    // Unmatched handlers are logged and skipped, and the loop carries on.
                    UnityEngine.Debug.LogWarning("not implemented.");
                }
            }
        }

        /// <summary>
        /// Yields each stored (handler, handledEventsToo) tuple boxed as object, not the bare
        /// delegate.
        /// </summary>
        IEnumerator<object> IEnumerable<object>.GetEnumerator()
        {
            foreach (var item in this.handlers)
            {
                yield return item;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (var item in this.handlers)
            {
                yield return item;
            }
        }
    }

    public class UIElement : System.ComponentModel.ICustomTypeDescriptor
    {
        /// <summary>
        /// Registered once for the type, keyed to UIElement and the PropertyChanged name; every
        /// instance raises change notifications through it.
        /// </summary>
        public static readonly UIElementEvent PropertyChangedEvent = UIElementEvent.Register(typeof(UIElement), nameof(PropertyChanged));

        /// <summary>
        /// Built on the first GetProperties call and reused after that, so attached properties
        /// added afterwards are not in it.
        /// </summary>
        private System.ComponentModel.PropertyDescriptorCollection propertyDescriptorCollection;

        /// <summary>
        /// Slot array for ordinary properties, indexed by UIElementProperty.Index; its length
        /// bounds which properties this instance accepts.
        /// </summary>
        private readonly PropertyData[] datas;
        /// <summary>
        /// Attached data is created on the first write through a Prepare call, and reads through
        /// GetPropertyData return null until then.
        /// </summary>
        private readonly Dictionary<UIElementProperty, PropertyData> attachedData = new Dictionary<UIElementProperty, PropertyData>();

        public UIElement()
        {
            // Passes GetType(), the runtime type, so the slot set depends on the concrete
            // subclass.
            this.datas = UIElementProperty.CreateFields(this.GetType());
        }

        /// <summary>
        /// Set-only: assigning routes to SetCoreValue, so a binding assigned here is attached
        /// rather than stored as a plain value.
        /// </summary>
        public object this[UIElementProperty property]
        {
            set
            {
                this.SetCoreValue(property, value);
            }
        }

        /// <summary>
        /// This form writes through the key, so it works for read-only properties too.
        /// </summary>
        public object this[UIElementPropertyKey propertyKey]
        {
            set
            {
                this.SetCoreValue(propertyKey, value);
            }
        }

        /// <summary>
        /// Set-only: each assignment adds another handler to the event, and nothing is removed
        /// here.
        /// </summary>
        public UIElementEventHandler this[UIElementEvent @event]
        {
            set
            {
                @event.AddHandler(this, value);
            }
        }

        /// <summary>
        /// Subscribing goes through AddHandler, so a null handler throws ArgumentNullException
        /// instead of being ignored.
        /// </summary>
        public event UIElementEventHandler<UIElementPropertyChangedEventArgs> PropertyChanged
        {
            add => AddHandler(PropertyChangedEvent, value);
            remove => RemoveHandler(PropertyChangedEvent, value);
        }

        /// <summary>
        /// Returns the final value, or the type-level default when no data exists yet or the final
        /// value is DBNull. An unset attached property therefore reads as its default, never as
        /// DBNull.
        /// </summary>
        public object GetValue(UIElementProperty property)
        {
            var data = this.GetPropertyData(property);

            if (data != null && !(data.FinalValue is NullValue))
            {
                return data.FinalValue;
            }

            return property.GetDefaultValue(this.GetType());
        }

        /// <summary>
        /// Returns the raw core slot, which may be a BindingBase rather than its result; it is
        /// DBNull when an attached property has no data.
        /// </summary>
        public object GetCoreValue(UIElementProperty property)
        {
            var data = this.GetPropertyData(property);

            if (data != null)
            {
                return data.CoreValue;
            }

            return NullValue.Value;
        }

        /// <summary>
        /// Returns what the last recompute or SetFinalValue stored as CurrentValue; it is DBNull
        /// when an attached property has no data.
        /// </summary>
        public object GetCurrentValue(UIElementProperty property)
        {
            var data = this.GetPropertyData(property);

            if (data != null)
            {
                return data.CurrentValue;
            }

            return NullValue.Value;
        }

        /// <summary>
        /// Writes the local value layer. The raw value is validated first, so a throwing validator
        /// leaves the stored value unchanged, and the method recomputes only when the final value
        /// differs from it.
        /// </summary>
        public void SetValue(UIElementProperty property, object value)
        {
            // Throws InvalidOperationException for a property with a Key; use the key overload for
            // those.
            PropertyData data = this.PreparePropertyData(property);

            var settings = property.GetSettings(this.GetType());
            settings.InvokeValidateCallback(this, value);

            if (!Equals(data.Value, value))
            {
                data.Value = value;
            }

            // The comparison is against the final value, not the old one: setting 5 when
            // FinalValue is already 5 skips the recompute and raises no event, even if the stored
            // value changed.
            if (!Equals(data.FinalValue, value))
            {
                this.UpdateFinalValue(property, data);
            }
        }

        /// <summary>
        /// Key overload of SetValue: the same steps without the read-only check, which is how
        /// read-only properties get a local value.
        /// </summary>
        public void SetValue(UIElementPropertyKey propertyKey, object value)
        {
            var data = this.PreparePropertyData(propertyKey);

            var property = propertyKey.Property;
            var settings = property.GetSettings(this.GetType());
            settings.InvokeValidateCallback(this, value);

            var oldValue = data.GetCurrentValue(this);

            if (!Equals(data.Value, value))
            {
                data.Value = value;
            }

            if (!Equals(data.FinalValue, value))
            {
                this.UpdateFinalValue(property, data);
            }
        }

        /// <summary>
        /// Replaces the core layer, and passing a BindingBase makes the element bind rather than
        /// store. Unlike SetValue, only the computed final value is validated, inside
        /// UpdateFinalValue.
        /// </summary>
        public void SetCoreValue(UIElementProperty property, object value)
        {
            // The value is passed along so that a read-only property can still accept a write-only
            // binding.
            var data = this.PreparePropertyData(property, value);

            if (!Equals(data.CoreValue, value))
            {
                // The old binding is detached before it is overwritten; after the assignment no
                // reference to it would remain.
                if (data.CoreValue is BindingBase before)
                {
                    before.Detach(this);
                }

                data.CoreValue = value;

                // The new binding is attached only after it is stored, and the recompute then
                // reflects the new core value.
                if (data.CoreValue is BindingBase after)
                {
                    after.Attach(this, property);
                }

                this.UpdateFinalValue(property, data);
            }
        }

        /// <summary>
        /// Key overload: no read-only check, with the same binding swap and recompute as above.
        /// </summary>
        public void SetCoreValue(UIElementPropertyKey propertyKey, object value)
        {
            var data = this.PreparePropertyData(propertyKey);

            if (!Equals(data.CoreValue, value))
            {
                var property = propertyKey.Property;

                if (data.CoreValue is BindingBase before)
                {
                    before.Detach(this);
                }

                data.CoreValue = value;

                if (data.CoreValue is BindingBase after)
                {
                    after.Attach(this, property);
                }

                this.UpdateFinalValue(property, data);
            }
        }

        /// <summary>
        /// Clears only the local layer to DBNull and recomputes; a second call finds DBNull and
        /// does nothing.
        /// </summary>
        public void ResetValue(UIElementProperty property)
        {
            var data = this.PreparePropertyData(property);

            if (!(data.Value is NullValue))
            {
                data.Value = NullValue.Value;
                this.UpdateFinalValue(property, data);
            }
        }

        public void ResetValue(UIElementPropertyKey propertyKey)
        {
            var data = this.PreparePropertyData(propertyKey);

            if (!(data.Value is NullValue))
            {
                data.Value = NullValue.Value;
                this.UpdateFinalValue(propertyKey.Property, data);
            }
        }

        /// <summary>
        /// Forces the final value to the default without running the value callback. The stored
        /// layers are kept, so the next recompute can restore the old result.
        /// </summary>
        public void ResetFinalValue(UIElementProperty property)
        {
            var data = this.PreparePropertyData(property);

            this.UpdateFinalValue(property, data, NullValue.Value);
        }

        public void ResetFinalValue(UIElementPropertyKey propertyKey)
        {
            var data = this.PreparePropertyData(propertyKey);

            this.UpdateFinalValue(propertyKey.Property, data, NullValue.Value);
        }

        /// <summary>
        /// Recomputes from the stored layers and flags the resulting change event as read-only.
        /// </summary>
        public void RefreshValue(UIElementProperty property)
        {
            var data = this.PreparePropertyData(property);

            this.UpdateFinalValue(property, data, true);
        }

        public void RefreshValue(UIElementPropertyKey propertyKey)
        {
            var data = this.PreparePropertyData(propertyKey);

            this.UpdateFinalValue(propertyKey.Property, data, true);
        }

        /// <summary>
        /// Bypasses the layers: the value goes through the value callback into FinalValue, and the
        /// raw value is kept as CurrentValue until the next recompute overwrites both.
        /// </summary>
        public void SetFinalValue(UIElementProperty property, object value)
        {
            var data = this.PreparePropertyData(property);

            this.UpdateFinalValue(property, data, value);
            data.CurrentValue = value;
        }

        /// <summary>
        /// The key overload changes only the final value, and CurrentValue keeps what the last
        /// recompute stored.
        /// </summary>
        public void SetFinalValue(UIElementPropertyKey propertyKey, object value)
        {
            var data = this.PreparePropertyData(propertyKey);

            this.UpdateFinalValue(propertyKey.Property, data, value);
        }

        /// <summary>
        /// Tells 'never set' apart from 'set to default'. It returns DBNull when no data exists or
        /// HasValue() is false; otherwise it returns the final value, or the settings default if
        /// the final value is DBNull.
        /// </summary>
        public object ReadValue(UIElementProperty property)
        {
            var data = this.GetPropertyData(property);
            var settings = property.GetSettings(this.GetType());

            if (data != null && data.HasValue())
            {
                if (!(data.FinalValue is NullValue))
                {
                    return data.FinalValue;
                }
                else
                {
                    return settings.DefaultValue;
                }
            }

            return NullValue.Value;
        }

        /// <summary>
        /// Rejects a null event or handler with ArgumentNullException, then lets the event store
        /// the handler for this element.
        /// </summary>
        public void AddHandler(UIElementEvent @event, UIElementEventHandler value)
        {
            if (@event == null)
            {
                throw new ArgumentNullException(nameof(@event));
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            @event.AddHandler(this, value);
        }

        public void AddHandler<T>(UIElementEvent @event, UIElementEventHandler<T> value) where T : UIElementEventArgs
        {
            if (@event == null)
            {
                throw new ArgumentNullException(nameof(@event));
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            @event.AddHandler(this, value);
        }

        /// <summary>
        /// Applies the same null checks as AddHandler before asking the event to drop the handler.
        /// </summary>
        public void RemoveHandler(UIElementEvent @event, UIElementEventHandler value)
        {
            if (@event == null)
            {
                throw new ArgumentNullException(nameof(@event));
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            @event.RemoveHandler(this, value);
        }

        public void RemoveHandler<T>(UIElementEvent @event, UIElementEventHandler<T> value) where T : UIElementEventArgs
        {
            if (@event == null)
            {
                throw new ArgumentNullException(nameof(@event));
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            @event.RemoveHandler(this, value);
        }

        /// <summary>
        /// A registered property with the CLR property's name is written through SetFinalValue,
        /// skipping the layers, and any other property is set by reflection. A registered read-only
        /// property still throws at the read-only check.
        /// </summary>
        internal void SetValue(System.Reflection.PropertyInfo propertyInfo, object value)
        {
            var property = UIElementProperty.GetProperty(this.GetType(), propertyInfo.Name);

            if (property != null)
            {
                this.SetFinalValue(property, value);
            }
            else
            {
                propertyInfo.SetValue(this, value);
            }
        }

        /// <summary>
        /// Builds the args with the read-only flag and hands them to the overridable
        /// OnPropertyChanged.
        /// </summary>
        internal void InvokePropertyChangedEvent(UIElementProperty property, object oldValue, object newValue, bool isReadOnly)
        {
            var e = new UIElementPropertyChangedEventArgs(property, oldValue, newValue)
            {
                IsReadOnly = isReadOnly,
            };

            this.OnPropertyChanged(e);
        }

        /// <summary>
        /// Returns the live key view of the attached dictionary, so preparing a new attached
        /// property during enumeration throws.
        /// </summary>
        internal IEnumerable<UIElementProperty> GetAttachedProperties()
        {
            return this.attachedData.Keys;
        }

        /// <summary>
        /// Keeps SetterList sorted by ascending Order and keeps exactly one Changed subscription,
        /// on the last setter. That last setter is the only one whose Changed event triggers a
        /// refresh.
        /// </summary>
        internal void AddPropertySetter(UIElementPropertySetter setter)
        {
            if (setter == null) throw new ArgumentNullException(nameof(setter));

            // A setter for a read-only property prepares its data through the key, which skips the
            // read-only check.
            var data = setter.Property.Key != null ? this.PreparePropertyData(setter.Property.Key) : this.PreparePropertyData(setter.Property);

            // The current last setter is unsubscribed first, because the insert may move it out of
            // last place; without this, its handler would stay attached alongside the new one.
            var lastSetter = data.SetterList.LastOrDefault();
            if (lastSetter != null)
            {
                lastSetter.Changed -= this.PropertySetter_Changed;
            }

            // Scans from the end for the first setter with a lower Order and inserts just after
            // it. Orders [1, 3, 3] with a new 3 stop at index 0 and insert at 1, giving [1, new,
            // 3, 3]. A new 5 goes last, and if no setter is lower, i ends at -1 and the new one
            // goes first.
            var i = data.SetterList.Count - 1;
            for (; i >= 0; i--)
            {
                if (data.SetterList[i].Order < setter.Order)
                {
                    break;
                }
            }

            data.SetterList.Insert(i + 1, setter);

            // A binding setter is attached to this element before the recompute.
            if (setter.Value is BindingBase binding)
            {
                binding.Attach(this, setter.Property);
            }

            this.UpdateFinalValue(setter.Property, data);

            // The list holds at least the new setter, so LastOrDefault is never null here.
            data.SetterList.LastOrDefault().Changed += this.PropertySetter_Changed;
        }

        /// <summary>
        /// Reverses AddPropertySetter: it drops the subscription, detaches any binding and removes
        /// the setter. It recomputes only when that setter was last, then subscribes the new last
        /// setter.
        /// </summary>
        internal void RemovePropertySetter(UIElementPropertySetter setter)
        {
            if (setter == null) throw new ArgumentNullException(nameof(setter));

            var data = this.GetPropertyData(setter.Property);

            var lastSetter = data.SetterList.LastOrDefault();
            var isLastSetter = lastSetter == setter;
            if (lastSetter != null)
            {
                lastSetter.Changed -= this.PropertySetter_Changed;
            }

            if (setter.Value is BindingBase binding)
            {
                binding.Detach(this);
            }

            data.SetterList.Remove(setter);

            // Removing a setter that wasn't last leaves the final value alone, which matches the
            // single subscription on the last setter.
            if (isLastSetter)
            {
                this.UpdateFinalValue(setter.Property, data);
            }

            var newLastSetter = data.SetterList.LastOrDefault();
            if (newLastSetter != null)
            {
                newLastSetter.Changed += this.PropertySetter_Changed;
            }
        }

        /// <summary>
        /// Overrides must call base, or PropertyChanged subscribers stop hearing about changes.
        /// </summary>
        protected virtual void OnPropertyChanged(UIElementPropertyChangedEventArgs e)
        {
            this.InvokeEvent(PropertyChangedEvent, e);
        }

        /// <summary>
        /// Both overloads null-check their arguments and forward to the event's own Invoke for this
        /// element.
        /// </summary>
        protected void InvokeEvent(UIElementEvent @event, UIElementEventArgs e)
        {
            if (@event == null)
            {
                throw new ArgumentNullException(nameof(@event));
            }

            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            @event.Invoke(this, e);
        }

        protected void InvokeEvent<T>(UIElementEvent @event, T e) where T : UIElementEventArgs
        {
            if (@event == null)
            {
                throw new ArgumentNullException(nameof(@event));
            }

            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            @event.Invoke(this, e);
        }

        /// <summary>
        /// Runs the action only while the args are unhandled, so setting Handled beforehand
        /// suppresses it.
        /// </summary>
        protected void InvokeAction<T>(Action<T> action, T e) where T : UIElementEventArgs
        {
            if (!e.Handled)
            {
                action(e);
            }
        }

        /// <summary>
        /// Creates one descriptor per registered property of the runtime type, then one per
        /// attached property present now. Attached properties added later are missed, because
        /// GetProperties caches this result.
        /// </summary>
        private static System.ComponentModel.PropertyDescriptorCollection Create(UIElement element)
        {
            var properties = UIElementProperty.GetProperties(element.GetType());
            var propertyDescriptors = new List<System.ComponentModel.PropertyDescriptor>(Enumerable.Count(properties) + element.attachedData.Count);

            foreach (var item in properties)
            {
                var descriptor = new UIElementPropertyDescriptor(item);
                propertyDescriptors.Add(descriptor);
            }

            foreach (var pair in element.attachedData)
            {
                var descriptor = new UIElementPropertyDescriptor(pair.Key);
                propertyDescriptors.Add(descriptor);
            }

            return new System.ComponentModel.PropertyDescriptorCollection(propertyDescriptors.ToArray());
        }

        private void UpdateFinalValue(UIElementProperty property, PropertyData data)
        {
            this.UpdateFinalValue(property, data, false);
        }

        /// <summary>
        /// Recomputes from the layers. Example: with default 0, FinalValue DBNull, a current value
        /// of 5 and an identity value callback, before is 0 and final is 5, so FinalValue becomes 5
        /// and the callback and event get (0, 5).
        /// </summary>
        private void UpdateFinalValue(UIElementProperty property, PropertyData data, bool isReadOnly)
        {
            var settings = property.GetSettings(this.GetType());
            // DBNull counts as the default, so when FinalValue is DBNull and the computed result
            // equals the default, nothing is raised and FinalValue stays DBNull.
            var before = data.FinalValue is NullValue ? settings.DefaultValue : data.FinalValue;
            var value = data.GetCurrentValue(this);
            value = value is NullValue ? settings.DefaultValue : value;
            var final = settings.InvokeValueCallback(this, value);

            // Validation runs before anything is stored, so if it throws, CurrentValue and
            // FinalValue keep their previous values.
            settings.InvokeValidateCallback(this, final);
            // CurrentValue keeps the pre-callback value, after DBNull has been replaced by the
            // default.
            data.CurrentValue = value;

            if (!Equals(before, final))
            {
                // FinalValue is stored before the callbacks run, so a changed callback or event
                // handler that calls GetValue sees the new value.
                data.FinalValue = final;
                settings.InvokeChangedCallback(this, before, final);
                this.InvokePropertyChangedEvent(property, before, final, isReadOnly);
            }
        }

        private void UpdateFinalValue(UIElementProperty property, PropertyData data, object value)
        {
            this.UpdateFinalValue(property, data, value, false);
        }

        /// <summary>
        /// Explicit-value variant: DBNull means the default and skips the value callback, while
        /// other values go through it. CurrentValue is not touched.
        /// </summary>
        private void UpdateFinalValue(UIElementProperty property, PropertyData data, object value, bool isReadOnly)
        {
            var settings = property.GetSettings(this.GetType());
            var before = data.FinalValue is NullValue ? settings.DefaultValue : data.FinalValue;
            var final = value is NullValue ? settings.DefaultValue : settings.InvokeValueCallback(this, value);
            settings.InvokeValidateCallback(this, final);

            if (!Equals(before, final))
            {
                data.FinalValue = final;
                settings.InvokeChangedCallback(this, before, final);
                this.InvokePropertyChangedEvent(property, before, final, isReadOnly);
            }
        }

        /// <summary>
        /// Non-creating lookup: it returns null for an attached property with no data yet and
        /// throws ArgumentException for an ordinary property outside this instance's slots.
        /// </summary>
        private PropertyData GetPropertyData(UIElementProperty property)
        {
            if (property == null)
            {
                throw new ArgumentNullException(nameof(property));
            }

            if (property.IsAttached)
            {
                if (!this.attachedData.ContainsKey(property))
                {
                    return null;
                }

                return this.attachedData[property];
            }
            else
            {
                if (property.Index < 0 || property.Index >= this.datas.Length)
                {
                    throw new ArgumentException($"Property '{property}' is not available on '{this}'.", nameof(property));
                }

                return this.datas[property.Index];
            }
        }

        /// <summary>
        /// Same lookup, keyed by the property behind the key.
        /// </summary>
        private PropertyData GetPropertyData(UIElementPropertyKey propertyKey)
        {
            if (propertyKey == null)
            {
                throw new ArgumentNullException(nameof(propertyKey));
            }

            var property = propertyKey.Property;

            if (property.IsAttached)
            {
                if (!this.attachedData.ContainsKey(property))
                {
                    return null;
                }

                return this.attachedData[property];
            }
            else
            {
                if (property.Index < 0 || property.Index >= this.datas.Length)
                {
                    throw new ArgumentException($"Property '{property}' is not available on '{this}'.", nameof(property));
                }

                return this.datas[property.Index];
            }
        }

        /// <summary>
        /// A read-only property passes only when the value is a write-only binding, and any other
        /// value throws InvalidOperationException. Attached data is created on first use.
        /// </summary>
        private PropertyData PreparePropertyData(UIElementProperty property, object value)
        {
            var binding = value as BindingBase;

            if (property == null)
            {
                throw new ArgumentNullException(nameof(property));
            }

            if (property.Key != null)
            {
                if (binding == null || binding.Mode != BindingMode.WriteOnly)
                {
                    throw new InvalidOperationException("Permission denied.: '" + property.FullName + "' is readonly.");
                }
            }

            if (property.IsAttached)
            {
                if (!this.attachedData.ContainsKey(property))
                {
                    this.attachedData.Add(property, new PropertyData());
                }

                return this.attachedData[property];
            }
            else
            {
                // ArgumentOutOfRangeException derives from ArgumentException, so callers that
                // catch ArgumentException cover both the prepare and plain lookups.
                if (property.Index < 0 || property.Index >= this.datas.Length)
                {
                    throw new ArgumentOutOfRangeException($"Property '{property}' is not available on '{this}'.");
                }

                return this.datas[property.Index];
            }
        }

        /// <summary>
        /// Rejects every write to a read-only property; the key overloads are the way to write
        /// those.
        /// </summary>
        private PropertyData PreparePropertyData(UIElementProperty property)
        {
            if (property == null)
            {
                throw new ArgumentNullException(nameof(property));
            }

            if (property.Key != null)
            {
                throw new InvalidOperationException("Permission denied.: '" + property.FullName + "' is readonly.");
            }

            if (property.IsAttached)
            {
                if (!this.attachedData.ContainsKey(property))
                {
                    this.attachedData.Add(property, new PropertyData());
                }

                return this.attachedData[property];
            }
            else
            {
                if (property.Index < 0 || property.Index >= this.datas.Length)
                {
                    throw new ArgumentOutOfRangeException($"Property '{property}' is not available on '{this}'.");
                }

                return this.datas[property.Index];
            }
        }

        /// <summary>
        /// Holding the key is the write permission, so no read-only check happens here.
        /// </summary>
        private PropertyData PreparePropertyData(UIElementPropertyKey propertyKey)
        {
            if (propertyKey == null)
            {
                throw new ArgumentNullException(nameof(propertyKey));
            }

            var property = propertyKey.Property;

            if (property.IsAttached)
            {
                if (!this.attachedData.ContainsKey(property))
                {
                    this.attachedData.Add(property, new PropertyData());
                }

                return this.attachedData[property];
            }
            else
            {
                if (property.Index < 0 || property.Index >= this.datas.Length)
                {
                    throw new ArgumentOutOfRangeException($"Property '{property}' is not available on '{this}'.");
                }

                return this.datas[property.Index];
            }
        }

        /// <summary>
        /// A setter with a PropertyKey refreshes through the key overload, which avoids the
        /// read-only check of the property overload; other senders are ignored.
        /// </summary>
        private void PropertySetter_Changed(object sender, EventArgs e)
        {
            if (sender is UIElementPropertySetter setter)
            {
                if (setter.PropertyKey != null)
                {
                    this.RefreshValue(setter.PropertyKey);
                }
                else
                {
                    this.RefreshValue(setter.Property);
                }
            }
        }

        #region CustomType

        System.ComponentModel.AttributeCollection System.ComponentModel.ICustomTypeDescriptor.GetAttributes()
        {
            throw new NotImplementedException();
        }

        string System.ComponentModel.ICustomTypeDescriptor.GetClassName()
        {
            throw new NotImplementedException();
        }

        string System.ComponentModel.ICustomTypeDescriptor.GetComponentName()
        {
            throw new NotImplementedException();
        }

        System.ComponentModel.TypeConverter System.ComponentModel.ICustomTypeDescriptor.GetConverter()
        {
            throw new NotImplementedException();
        }

        System.ComponentModel.EventDescriptor System.ComponentModel.ICustomTypeDescriptor.GetDefaultEvent()
        {
            throw new NotImplementedException();
        }

        System.ComponentModel.PropertyDescriptor System.ComponentModel.ICustomTypeDescriptor.GetDefaultProperty()
        {
            throw new NotImplementedException();
        }

        object System.ComponentModel.ICustomTypeDescriptor.GetEditor(Type editorBaseType)
        {
            throw new NotImplementedException();
        }

        System.ComponentModel.EventDescriptorCollection System.ComponentModel.ICustomTypeDescriptor.GetEvents()
        {
            throw new NotImplementedException();
        }

        System.ComponentModel.EventDescriptorCollection System.ComponentModel.ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Builds the collection once and hooks PropertyChanged once to notify the matching
        /// descriptor. The name lookup returns null for unknown names, so those changes are
        /// skipped.
        /// </summary>
        System.ComponentModel.PropertyDescriptorCollection System.ComponentModel.ICustomTypeDescriptor.GetProperties()
        {
            if (this.propertyDescriptorCollection == null)
            {
                this.propertyDescriptorCollection = Create(this);
                this.PropertyChanged += (object sender, UIElementPropertyChangedEventArgs e) =>
                {
                    if (this.propertyDescriptorCollection[e.PropertyName] is UIElementPropertyDescriptor propertyDescriptor)
                    {
                        propertyDescriptor.InvokeValueChanged(this);
                    }
                };
            }

            return this.propertyDescriptorCollection;
        }

        /// <summary>
        /// The attribute filter is ignored, and the full cached collection is returned.
        /// </summary>
        System.ComponentModel.PropertyDescriptorCollection System.ComponentModel.ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            return ((System.ComponentModel.ICustomTypeDescriptor)this).GetProperties();
        }

        /// <summary>
        /// Every descriptor is owned by this element.
        /// </summary>
        object System.ComponentModel.ICustomTypeDescriptor.GetPropertyOwner(System.ComponentModel.PropertyDescriptor pd)
        {
            return this;
        }

        #endregion
    }

}

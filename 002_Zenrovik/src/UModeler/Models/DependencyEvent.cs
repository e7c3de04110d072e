/*
 * Subscribes, through reflection, to a named event on a source object, and each time that event
 * fires it runs one callback per registered target member with the event's sender and arguments.
 * The source is resolved by SourceName through the owning PropertyInstance. When that property of
 * the owner changes, the subscription moves from the old source to the new one, and property
 * targets are then called with null arguments. Targets are added with Add, and Dispose detaches
 * both the owner handler and the source handler.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Zenrovik.UModeler.Models
{
    internal class DependencyEvent : IDisposable
    {
        private readonly PropertyInstance propertyInstance;

        /// <summary>
        /// Targets paired with their order value; each target gets one callback per event.
        /// </summary>
        private readonly DependencyTargetCollection dependencyTargets = new DependencyTargetCollection();

        private readonly Action<MemberInfo, object[]> action;

        /// <summary>
        /// Event currently subscribed on sourceInstance, or null when nothing is bound; it changes
        /// only through SetEventInfo, which keeps the handler attached at most once.
        /// </summary>
        private EventInfo eventInfo;

        private SourceInstance sourceInstance;

        private MemberInfo sourceMemberInfo;

        private bool isDisposed = false;

        /// <summary>
        /// Reentrancy guard: it is set while the callback runs, so an event raised again from
        /// inside the callback throws instead of recursing.
        /// </summary>
        private bool isInvoking;

        /// <summary>
        /// An empty name skips the owner's PropertyChanged subscription and makes Key the bare
        /// event name.
        /// </summary>
        public string SourceName { get; } = string.Empty;

        public DependencyEvent(PropertyInstance propertyInstance, string sourceName, string eventName, Action<MemberInfo, object[]> action)
        {
            if (propertyInstance == null)
            {
                throw new ArgumentNullException(nameof(propertyInstance));
            }

            if (sourceName == null)
            {
                throw new ArgumentNullException(nameof(sourceName));
            }

            if (eventName == null)
            {
                throw new ArgumentNullException(nameof(eventName));
            }

            if (eventName == string.Empty)
            {
                throw new ArgumentException("An empty string is not allowed.", nameof(eventName));
            }

            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            this.propertyInstance = propertyInstance;
            SourceName            = sourceName;
            EventName             = eventName;
            this.action           = action;

            // The source may resolve to null; then no event is bound until a later Refresh finds
            // one.
            var tuple = this.propertyInstance.GetSourceInstance(sourceName);
            sourceInstance   = tuple.Item1;
            sourceMemberInfo = tuple.Item2;

            SetEventInfo(sourceInstance?.GetEventInfo(eventName));

            // Only a named source can be swapped later, so only then is the owner's
            // PropertyChanged watched; Dispose applies the same test to undo it.
            if (SourceName != string.Empty)
            {
                this.propertyInstance.AddPropertyChangedEventHandler(Instance_PropertyChanged);
            }
        }

        /// <summary>
        /// Binds straight to a given source; SourceName stays empty, so no owner property is
        /// watched.
        /// </summary>
        public DependencyEvent(SourceInstance sourceInstance, string eventName, Action<MemberInfo, object[]> action)
        {
            this.sourceInstance = sourceInstance ?? throw new ArgumentNullException(nameof(sourceInstance));
            EventName           = eventName;
            this.action         = action;
            SetEventInfo(this.sourceInstance.GetEventInfo(eventName));
        }

        /// <summary>
        /// Ignored once disposed, so late registrations never reach a detached event.
        /// </summary>
        public void Add(int order, MemberInfo memberInfo)
        {
            if (isDisposed)
            {
                return;
            }

            if (memberInfo == null)
            {
                throw new ArgumentNullException(nameof(memberInfo));
            }

            dependencyTargets.Add((order, memberInfo));
        }

        public void Dispose()
        {
            if (isDisposed)
            {
                return;
            }

            if (SourceName != string.Empty)
            {
                propertyInstance.RemovePropertyChangedEventHandler(Instance_PropertyChanged);
            }

            // Detaches Source_EventInvoked from the source so the source no longer calls back into
            // this object.
            SetEventInfo(null);

            isDisposed = true;
        }

        /// <summary>
        /// Order matters: the handler must be removed while sourceInstance still points at the old
        /// object, because RemoveHandler reads that field; only then is the source resolved again
        /// and the new event bound.
        /// </summary>
        public void Refresh()
        {
            SetEventInfo(null);
            var tuple = propertyInstance.GetSourceInstance(SourceName);
            sourceInstance   = tuple.Item1;
            sourceMemberInfo = tuple.Item2;
            SetEventInfo(sourceInstance?.GetEventInfo(EventName));
            InvokeActionOnlyPropertyInfo();
        }

        public string EventName { get; }

        public MemberInfo SourceMemberInfo => sourceMemberInfo;

        public SourceInstance SourceInstance => sourceInstance;

        /// <summary>
        /// Example: source "Child" and event "Changed" give "Child.Changed"; an empty source gives
        /// "Changed".
        /// </summary>
        internal string Key => SourceName == string.Empty ? EventName : SourceName + "." + EventName;

        /// <summary>
        /// Runs the callback once per target, packing the raw sender and event arguments into an
        /// object array.
        /// </summary>
        private void Source_EventInvoked(object sender, EventArgs e)
        {
            foreach (var dependencyTarget in dependencyTargets)
            {
                if (isInvoking)
                {
                    throw new InvalidOperationException($"'{propertyInstance.Type.FullName}' on the dependency '{Key}' has been called repeatedly.");
                }

                isInvoking = true;
                try
                {
                    action(dependencyTarget.Item2, new object[] { sender, e });
                }
                finally
                {
                    isInvoking = false;
                }
            }
        }

        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == SourceName)
            {
                Refresh();
            }
        }

        /// <summary>
        /// After a rebind only PropertyInfo targets are called, with null arguments since no event
        /// occurred; other member kinds wait for the next event.
        /// </summary>
        private void InvokeActionOnlyPropertyInfo()
        {
            foreach (var dependencyTarget in dependencyTargets)
            {
                if (dependencyTarget.Item2 is PropertyInfo)
                {
                    if (isInvoking)
                    {
                        throw new InvalidOperationException($"'{propertyInstance.Type.FullName}' on the dependency '{Key}' has been called repeatedly.");
                    }

                    isInvoking = true;
                    try
                    {
                        action(dependencyTarget.Item2, null);
                    }
                    finally
                    {
                        isInvoking = false;
                    }
                }
            }
        }

        /// <summary>
        /// Source_EventInvoked takes (object, EventArgs), so CreateDelegate can bind it to an event
        /// handler type whose argument derives from EventArgs; the add accessor is fetched even if
        /// non-public.
        /// </summary>
        private void AddHandler(EventHandler handler)
        {
            var del = Delegate.CreateDelegate(eventInfo.EventHandlerType, handler.Target, handler.Method);
            eventInfo.GetAddMethod(true).Invoke(sourceInstance.Instance, new object[] { del });
        }

        private void RemoveHandler(EventHandler handler)
        {
            // A new delegate over the same target and method compares equal to the one added,
            // which lets the remove accessor find it.
            var del = Delegate.CreateDelegate(eventInfo.EventHandlerType, handler.Target, handler.Method);
            eventInfo.GetRemoveMethod(true).Invoke(sourceInstance.Instance, new object[] { del });
        }

        /// <summary>
        /// Detaching before attaching keeps at most one subscription alive and releases the
        /// previous event before a new one, or none, is taken.
        /// </summary>
        private void SetEventInfo(EventInfo eventInfo)
        {
            if (this.eventInfo != null)
            {
                RemoveHandler(Source_EventInvoked);
            }

            this.eventInfo = eventInfo;

            if (this.eventInfo != null)
            {
                AddHandler(Source_EventInvoked);
            }
        }
    }
}

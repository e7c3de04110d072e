/*
 * One property dependency: the members (properties and methods, in their Order) that follow a
 * property of a source. The source is the instance itself, an INotifyPropertyChanged object held
 * in one of its fields or properties, or a static class. When the source raises PropertyChanged
 * for the property, each member is handed to the action in turn. When the instance's field or
 * property that holds the source changes, Refresh moves the subscription to the new source and
 * reports the dependent properties, as DependencyEvent does for events.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Zenrovik.UModeler.Models
{
    /// <summary>
    /// Connects the owning instance, the current source and the ordered targets, and keeps the
    /// source subscription current as the holder member changes.
    /// </summary>
    internal class DependencyProperty : IDisposable
    {
        /// <summary>
        /// The owning object, watched for changes to the member named SourceName; it stays null
        /// when the second constructor is used.
        /// </summary>
        private readonly PropertyInstance propertyInstance;

        private readonly DependencyTargetCollection dependencyTargets = new DependencyTargetCollection();

        private readonly Action<MemberInfo> action;

        /// <summary>
        /// The source currently subscribed to; it is replaced on each Refresh and may be null.
        /// </summary>
        private PropertyInstance sourceInstance;

        private MemberInfo sourceMemberInfo;

        private bool isDisposed = false;

        /// <summary>
        /// Set while the action runs so that a change raised from inside the action, back into this
        /// same dependency, throws instead of recursing.
        /// </summary>
        private bool isInvoking;

        /// <summary>
        /// Empty when the source is not held in a member of the owning instance.
        /// </summary>
        public string SourceName { get; } = string.Empty;

        public DependencyProperty(PropertyInstance propertyInstance, string sourceName, string propertyName, Action<MemberInfo> action)
        {
            if (propertyInstance == null)
            {
                throw new ArgumentNullException(nameof(propertyInstance));
            }

            if (sourceName == null)
            {
                throw new ArgumentNullException(nameof(sourceName));
            }

            if (propertyName == null)
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            if (propertyName == string.Empty)
            {
                throw new ArgumentException("An empty string is not allowed.", nameof(propertyName));
            }

            this.propertyInstance = propertyInstance;
            SourceName            = sourceName;
            PropertyName          = propertyName;
            this.action           = action ?? throw new ArgumentNullException(nameof(action));

            // Item1 is the source and Item2 the member that holds it; a null source leaves nothing
            // subscribed until a later Refresh finds one.
            var tuple = this.propertyInstance.GetPropertyInstance(sourceName);
            SetSourceInstance(tuple.Item1);
            sourceMemberInfo = tuple.Item2;

            // With an empty SourceName there is no holder member whose change could replace the
            // source.
            if (SourceName != string.Empty)
            {
                this.propertyInstance.AddPropertyChangedEventHandler(Instance_PropertyChanged);
            }
        }

        /// <summary>
        /// Builds a dependency on a fixed source: SourceName stays empty, so neither Dispose nor
        /// the holder handler touches the owning instance.
        /// </summary>
        public DependencyProperty(PropertyInstance sourceInstance, string propertyName, Action<MemberInfo> action)
        {
            PropertyName = propertyName;
            this.action  = action;
            SetSourceInstance(sourceInstance ?? throw new ArgumentNullException(nameof(sourceInstance)));
        }

        /// <summary>
        /// Targets added after Dispose are dropped without an error.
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

        /// <summary>
        /// Safe to call more than once; later calls return at once.
        /// </summary>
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

            // Unsubscribes from the current source and clears it.
            SetSourceInstance(null);

            isDisposed = true;
        }

        /// <summary>
        /// Methods are left out of the call, so they run only when the source itself raises
        /// PropertyChanged for PropertyName.
        /// </summary>
        public void Refresh()
        {
            var tuple = propertyInstance.GetPropertyInstance(SourceName);
            SetSourceInstance(tuple.Item1);
            sourceMemberInfo = tuple.Item2;
            InvokeAction(onlyPropertyInfo: true);
        }

        public string PropertyName { get; }

        public MemberInfo SourceMemberInfo => sourceMemberInfo;

        public PropertyInstance SourceInstance => sourceInstance;

        /// <summary>
        /// Identifies the dependency in the reentry error; for example source "Model" with property
        /// "Size" gives "Model.Size", and an empty source gives "Size".
        /// </summary>
        internal string Key => SourceName == string.Empty ? PropertyName : SourceName + "." + PropertyName;

        /// <summary>
        /// Names are compared exactly, so a notification with a null or empty name, which cannot
        /// equal a valid PropertyName, is ignored.
        /// </summary>
        private void Source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == PropertyName)
            {
                InvokeAction(onlyPropertyInfo: false);
            }
        }

        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == SourceName)
            {
                Refresh();
            }
        }

        private void InvokeAction(bool onlyPropertyInfo)
        {
            foreach (var dependencyTarget in dependencyTargets)
            {
                if (onlyPropertyInfo && !(dependencyTarget.MemberInfo is PropertyInfo))
                {
                    continue;
                }

                // Checked before each target, so a reentrant change fails on its first target; the
                // finally clears the flag even when the action throws.
                if (isInvoking)
                {
                    throw new InvalidOperationException($"'{sourceInstance?.Type.FullName}' on the dependency '{Key}' has been called repeatedly.");
                }

                isInvoking = true;
                try
                {
                    action(dependencyTarget.MemberInfo);
                }
                finally
                {
                    isInvoking = false;
                }
            }
        }

        private void SetSourceInstance(PropertyInstance instance)
        {
            // The handler is removed from the old source before the new one is stored, so a source
            // is never subscribed twice; null is allowed on either side.
            sourceInstance?.RemovePropertyChangedEventHandler(Source_PropertyChanged);
            sourceInstance = instance;
            sourceInstance?.AddPropertyChangedEventHandler(Source_PropertyChanged);
        }
    }
}

/*
 * Gives every mesh modifier a shared base as a Unity ScriptableObject: it keeps a serialized
 * string ID, name, enabled and object-mode flags plus a runtime selection flag, and raises
 * PropertyChanged for them through a PropertiesObject helper. The owning CyneZaEditableMesh
 * drives the lifecycle. Initialize binds the mesh and subscribes to the helper's change event.
 * Enter and Exit run the subclass hooks and then raise Entered and Exited, and Release
 * unsubscribes. Build hints from SetDirty are OR-ed into buildHint, and InvokeBuild, tagged to
 * IsEnabled changes, marks every hint dirty and asks the mesh to rebuild.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Zenrovik.UModeler;
using Zenrovik.UModeler.Models;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    [SuppressMessage("Style", "IDE0060")]
    public abstract class UMXModifier : ScriptableObject, 
                                        INotifyPropertyChanged, 
                                        IDisposable, 
                                        ISerializationCallbackReceiver,
                                        IServiceProvider, 
                                        IUMXBuildObject,
                                        IObjectMode
    {
        /// <summary>
        /// Helper that performs the change-checked field writes and reports them; its
        /// PropertyChanged reaches this object's listeners only between Initialize and Release.
        /// </summary>
        private readonly PropertiesObject obj;
        [SerializeField]
        private bool isObjectMode = false;
        private bool isDisposed;
        /// <summary>
        /// Not serialized, so selection does not survive a reload; it changes only through
        /// SetSelected and SetDeselected.
        /// </summary>
        private bool isSelected;
        /// <summary>
        /// Not serialized either; null until Initialize or OnDuplicate binds it, and while null
        /// Index is -1 and the service lookup for the mesh yields null.
        /// </summary>
        private CyneZaEditableMesh modelerMesh;
        /// <summary>
        /// Flags only accumulate: every SetDirty ORs into this field, and nothing in this class
        /// clears it.
        /// </summary>
        protected EdBuildHint buildHint;
        public abstract EdBuildVersion ModifierBuildVersion { get; }
        /// <summary>
        /// Both this and GetSelection default to null, so callers must handle a modifier that has
        /// neither.
        /// </summary>
        public virtual EditorMeshes GetEditorMeshes()
        {
            return null;
        }
        public virtual EdElemSelection GetSelection()
        {
            return null;
        }
        [HideInInspector]
        [SerializeField]
        bool isEnabled = true;
        /// <summary>
        /// A new GUID is made per constructed instance and stored as text; when the asset loads,
        /// Unity's serializer overwrites it with the saved value.
        /// </summary>
        [SerializeField]
        string modifierID = string.Format("{0}", Guid.NewGuid());
        protected UMXModifier()
        {
            obj = new PropertiesObject(this);
        }
        public EdBuildHint BuildHint => buildHint;
        /// <summary>
        /// Only the hint is merged, e.g. a hint already holding A plus an incoming B leaves A|B.
        /// </summary>
        public void SetDirty(UMXCommandModificationType inModificationType, EdBuildHint inHint)
        {
            buildHint |= inHint;
        }
        /// <summary>
        /// Gives the copy a fresh ID so it never shares the source's GUID, then rebinds it to the
        /// target mesh and renames it; a null sourceName makes the Name setter throw.
        /// </summary>
        public virtual void OnDuplicate(CyneZaEditableMesh modelerMesh, string sourceName)
        {
            ID = Guid.NewGuid();
            this.modelerMesh = modelerMesh;
            Name = sourceName;
        }
        public CyneZaEditableMesh GetModeler()
        {
            return modelerMesh;
        }
        /// <summary>
        /// Position in the owning mesh's Modifiers list; -1 when no mesh is bound or the list does
        /// not contain this modifier.
        /// </summary>
        public int Index
        {
            get
            {
                if(modelerMesh != null)
                    return modelerMesh.Modifiers.IndexOf(this);
                return -1;
            }
        }
        public Guid ID
        {
            // Parsed on every read, so a stored string that is not a GUID makes Guid.Parse throw
            // FormatException.
            get => Guid.Parse(modifierID);
            private set => modifierID = string.Format("{0}", value);
        }
        public string Name
        {
            // Backed by the UnityEngine.Object name, so the asset name and this property are one
            // value.
            get => name;
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));

                // An equal value returns early, so a no-op assignment raises no PropertyChanged.
                if (name == value)
                    return;

                name = value;
                InvokePropertyChangedEvent(nameof(Name));
            }
        }
        public bool IsEnabled
        {
            get => isEnabled;
            // Goes through the PropertiesObject helper, which decides whether the value changed
            // and reports the change.
            set => this.SetField(ref isEnabled, value, nameof(IsEnabled));
        }
        public bool IsObjectMode
        {
            get => isObjectMode;
            set => this.SetField(ref isObjectMode, value, nameof(IsObjectMode));
        }
        public bool IsSelected
        {
            get => isSelected;
            private set => this.SetField(ref isSelected, value, nameof(IsSelected));
        }
        public event EventHandler Entered;
        public event EventHandler Exited;
        public event EventHandler Enabled;
        public event EventHandler Disabled;
        public event EventHandler Disposed;
        public event PropertyChangedEventHandler PropertyChanged;
        

        /// <summary>
        /// Only the owning mesh can call these; the private setter still raises PropertyChanged for
        /// IsSelected when the value flips.
        /// </summary>
        internal void SetSelected()
        {
            IsSelected = true;
        }

        internal void SetDeselected()
        {
            IsSelected = false;
        }
        /// <summary>
        /// Must run before Enter: it binds the mesh first and then lets OnInitialize subscribe to
        /// the helper, so an override that skips base.OnInitialize gets no property notifications.
        /// </summary>
        internal void Initialize(CyneZaEditableMesh modelerMesh)
        {
            this.modelerMesh = modelerMesh;
            OnInitialize();
        }

        internal void Release()
        {
            OnRelease();
        }

        internal void Enter()
        {
            OnEnter();
            OnEntered(EventArgs.Empty);
        }

        internal void Exit()
        {
            OnExit();
            OnExited(EventArgs.Empty);
        }

       

        /// <summary>
        /// Same accumulation as the public overload; the topology flag does not affect the result.
        /// </summary>
        internal void SetDirty(bool inTopologyChaged, EdBuildHint inModifierHint)
        {
            buildHint |= inModifierHint;
        }

        internal bool IsDisposed => isDisposed;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        protected void SetStringField(ref string field, string value, string propertyName)
        {
            obj.SetStringField(ref field, value, propertyName);
        }

        protected void SetField<T>(ref T field, T value, string propertyName)
        {
            obj.SetField(ref field, value, propertyName);
        }

        protected void SetField<T>(ref T field, T value, string propertyName, bool force)
        {
            obj.SetField(ref field, value, propertyName, force);
        }

        protected void InvokePropertyChangedEvent(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Pairs with OnRelease; a second Initialize without a Release in between subscribes again
        /// and each change is then reported twice.
        /// </summary>
        protected virtual void OnInitialize()
        {
            obj.PropertyChanged += InvokePropertyChangedEvent;
        }
        protected virtual void OnRelease()
        {
            obj.PropertyChanged -= InvokePropertyChangedEvent;
        }

        protected virtual void OnEnter()
        { }

        protected virtual void OnExit()
        { }

        protected virtual void OnEntered(EventArgs e)
        {
            Entered?.Invoke(this, e);
        }

        protected virtual void OnExited(EventArgs e)
        {
            Exited?.Invoke(this, e);
        }

        protected virtual void OnEnabled(EventArgs e)
        {
            Enabled?.Invoke(this, e);
        }

        protected virtual void OnDisabled(EventArgs e)
        {
            Disabled?.Invoke(this, e);
        }

        protected virtual void OnDisposed(EventArgs e)
        {
            Disposed?.Invoke(this, e);
        }


        protected virtual void OnAfterDeserialize()
        {

        }

        protected virtual void OnBeforeSerialize()
        {

        }

        public void TransformAllElement(Matrix4x4 applyMatrix4x4)
        {
            OnTransformAllElement(applyMatrix4x4);
        }

        protected virtual void OnTransformAllElement(Matrix4x4 applyMatrix4x4)
        {

        }

        /// <summary>
        /// Sets every hint bit through EdBuildHint.Mask and asks the bound mesh to rebuild; with no
        /// mesh bound only the hint changes.
        /// </summary>
        [OnPropertyChanged(nameof(IsEnabled))]
        void InvokeBuild()
        {
            SetDirty(false, EdBuildHint.Mask);
            GetModeler()?.Build();
        }

        /// <summary>
        /// Also tagged to IsEnabled changes; raises Enabled or Disabled to match the new value.
        /// </summary>
        [OnPropertyChanged(nameof(IsEnabled))]
        void OnIsEnabledPropertyChanged()
        {
            if (IsEnabled)
                OnEnabled(EventArgs.Empty);
            else
                OnDisabled(EventArgs.Empty);
        }






        /// <summary>
        /// Lets services resolve the owning mesh or the modifier itself; any other type yields
        /// null.
        /// </summary>
        object IServiceProvider.GetService(Type serviceType)
        {
            if (serviceType == typeof(CyneZaEditableMesh))
                return modelerMesh;

            if (serviceType == typeof(UMXModifier))
                return this;

            return null;
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            OnAfterDeserialize();
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            OnBeforeSerialize();
        }

        /// <summary>
        /// The flag makes a second call return at once, so Disposed fires at most once; Release is
        /// a separate step and is not called here.
        /// </summary>
        public void Dispose()
        {
            if (isDisposed)
                return;

            isDisposed = true;
            OnDisposed(EventArgs.Empty);
        }
    }
}

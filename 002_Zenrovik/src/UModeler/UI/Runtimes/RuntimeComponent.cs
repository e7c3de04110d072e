/*
 * Unity component that hosts a RuntimeApplication for as long as it is enabled. Enabling it
 * initializes the application from the serialized object list, and disabling it releases the
 * application. While enabled, each Update and OnGUI call is forwarded as a frame update and a GUI
 * pass, and focus changes activate or deactivate the application. Subclasses hook in through the
 * virtual On methods. Every forwarded call except the focus handler logs its exceptions, so they
 * do not propagate into Unity.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.UModeler.UI.Runtimes
{
    public abstract class RuntimeComponent : MonoBehaviour
    {
        private RuntimeApplication application;

        [SerializeField]
        private List<object> objectList = new List<object>();

        protected RuntimeComponent()
        {
        }

        protected virtual void OnEnabled(RuntimeApplication application)
        {
        }

        protected virtual void OnDisabled()
        {
        }

        protected virtual void OnUpdate(float deltaTime)
        {
            try
            {
                // This base call is what drives the application each frame. An override that skips
                // it stops the updates.
                this.application.UpdateInternal(deltaTime);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        protected virtual void OnRender()
        {
            try
            {
                this.application.OnGUI();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void OnEnable()
        {
            try
            {
                this.application = RuntimeApplication.Initialize(this.objectList);

                this.OnEnabled(this.application);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void OnDisable()
        {
            try
            {
                // Subclasses are notified before Release, while the application is still assigned.
                this.OnDisabled();

                this.application.Release();
                this.application = null;
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            if (this.application == null)
            {
                return;
            }

            if (hasFocus)
            {
                this.application.Activate();
            }
            else
            {
                this.application.Deactivate();
            }
        }

        private void Update()
        {
            this.OnUpdate(Time.deltaTime);
        }

        private void OnGUI()
        {
            this.OnRender();
        }
    }
}

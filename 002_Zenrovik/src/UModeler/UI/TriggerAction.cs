/*
 * Base for actions run when a trigger becomes active or inactive. Enter and Exit are the entry
 * points, and each calls its hook only when the matching CanEnter or CanExit check returns true
 * for the element.
 */
namespace Zenrovik.UModeler.UI
{
    public abstract class TriggerAction
    {
        protected TriggerAction()
        {

        }

        protected abstract bool CanEnter(FrameworkElement frameworkElement);

        protected abstract bool CanExit(FrameworkElement frameworkElement);

        protected abstract void OnEnter(FrameworkElement frameworkElement);

        protected abstract void OnExit(FrameworkElement frameworkElement);

        internal void Enter(FrameworkElement frameworkElement)
        {
            if (CanEnter(frameworkElement))
            {
                OnEnter(frameworkElement);
            }
        }

        internal void Exit(FrameworkElement frameworkElement)
        {
            if (CanExit(frameworkElement))
            {
                OnExit(frameworkElement);
            }
        }
    }
}

/*
 * The state of one condition of a MultiTrigger for one element: true while the condition holds,
 * raising Changed when that flips, as a trigger item does.
 */
namespace Zenrovik.UModeler.UI
{
    public abstract class ConditionItemBase : TriggerItemBase
    {
        protected ConditionItemBase(FrameworkElement frameworkElement)
            : base(frameworkElement)
        {
        }
    }
}

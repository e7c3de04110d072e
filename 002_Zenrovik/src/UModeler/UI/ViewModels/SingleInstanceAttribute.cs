/*
 * Marks a view model class of which the application keeps one instance: ModelessUtility hands
 * out that instance and it is not disposed when its window closes.
 */
using System;

namespace Zenrovik.UModeler.UI.ViewModels
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class SingleInstanceAttribute : Attribute
    {
        public static bool IsSingleInstance(Type type)
        {
            return type != null && type.IsDefined(typeof(SingleInstanceAttribute), false);
        }
    }
}

/*
 * Marks a class with the FrameworkElement type it provides render data for. The constructor
 * accepts FrameworkElement itself or any subclass, and throws for null or for an unrelated type.
 */
using System;

namespace Zenrovik.UModeler.UI
{
    [AttributeUsage(AttributeTargets.Class)]
    public class RenderDataAttribute : Attribute
    {
        public RenderDataAttribute(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            else if (type != typeof(FrameworkElement) && type.IsSubclassOf(typeof(FrameworkElement)) == false)
            {
                throw new ArgumentException(string.Format("{0} is not subclass of {1}", type, typeof(FrameworkElement)));
            }
            Type = type ?? throw new ArgumentNullException();
        }
        public Type Type { get; }
    }
}

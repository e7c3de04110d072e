/*
 * Supplies the OnPropertyEventAttribute base with the preferred name of the method that runs while
 * a given property is changing.
 */
using System.Reflection;

namespace Zenrovik.UModeler.Models
{
    /// <summary>
    /// OnPropertyChanging attribute that names the method called while a property is changing.
    /// </summary>
    /// <seealso cref="OnPropertyEventAttribute" />
    public sealed class OnPropertyChangingAttribute : OnPropertyEventAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OnPropertyChangingAttribute"/> class.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        public OnPropertyChangingAttribute(string propertyName)
            : base(propertyName)
        {
        }
        /// <summary>
        /// Gets the preferred name of the method.
        /// </summary>
        /// <param name="propertyInfo">The property information.</param>
        /// <returns>
        /// The preferred name of the method.
        /// </returns>
        protected override string GetPreferredMethodName(PropertyInfo propertyInfo)
        {
            // For a property named Size this yields "OnSizePropertyChanging". The name is built
            // only from the property's own Name, with no check that such a method exists.
            return "On" + propertyInfo.Name + "PropertyChanging";
        }
    }
}

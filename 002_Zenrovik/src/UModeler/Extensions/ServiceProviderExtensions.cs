/*
 * Typed wrappers over IServiceProvider.GetService. The plain form returns whatever the provider
 * gives, cast to the requested type. The Throwable forms turn a null result into an
 * ArgumentException before any cast.
 */
namespace Zenrovik.UModeler.Extensions
{
    using System;

    /// <summary>
    /// <see cref="IServiceProvider" />를 확장합니다.
    /// </summary>
    public static class ServiceProviderExtensions
    {
        #region Methods

        /// <summary>
        /// 지정된 형식의 서비스를 가져옵니다.
        /// </summary>
        /// <typeparam name="T">서비스의 형식입니다.</typeparam>
        /// <param name="serviceProvider">대상 서비스 공급자입니다.</param>
        /// <returns>서비스 개체입니다. 없으면 기본값입니다.</returns>
        public static T GetService<T>(this IServiceProvider serviceProvider)
        {
            // For a reference type T, a missing service comes back as null, and an object not
            // assignable to T makes the cast throw InvalidCastException.
            return (T)serviceProvider.GetService(typeof(T));
        }

        /// <summary>
        /// 지정된 형식의 서비스를 가져옵니다. 서비스가 없으면 예외가 발생합니다.
        /// </summary>
        /// <param name="serviceProvider">대상 서비스 공급자입니다.</param>
        /// <param name="serviceType">서비스의 형식입니다.</param>
        /// <returns>서비스 개체입니다.</returns>
        public static object GetServiceThrowable(this IServiceProvider serviceProvider, Type serviceType)
        {
            var service = serviceProvider.GetService(serviceType);

            if (service == null)
            {
                // The message names the provider through its ToString and the requested type.
                throw new ArgumentException($"{serviceProvider} does not have service '{serviceType}'.");
            }

            return service;
        }

        /// <summary>
        /// 지정된 형식의 서비스를 가져옵니다. 서비스가 없으면 예외가 발생합니다.
        /// </summary>
        /// <typeparam name="T">서비스의 형식입니다.</typeparam>
        /// <param name="serviceProvider">대상 서비스 공급자입니다.</param>
        /// <returns>서비스 개체입니다.</returns>
        public static T GetServiceThrowable<T>(this IServiceProvider serviceProvider)
        {
            // This goes through the non-generic overload, so a missing service throws there and
            // the cast only ever sees a non-null object.
            return (T)serviceProvider.GetServiceThrowable(typeof(T));
        }

        #endregion
    }
}

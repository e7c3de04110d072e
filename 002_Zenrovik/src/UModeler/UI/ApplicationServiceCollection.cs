/*
 * Finds every concrete class in the startup assemblies that implements IApplicationService and
 * carries an ApplicationServiceAttribute. It keeps those whose scope fits the application's type
 * and whose platform list allows the current Unity platform, then creates them in ascending
 * attribute Order. Each instance's Create result is stored in this ordered dictionary under its
 * service types, so GetService can look it up by Type. Services that name an ElementType are also
 * added to a shared list keyed by IEnumerable<ElementType>. Dispose walks the created service
 * objects in reverse creation order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using Zenrovik.UModeler.Loggings;
using Zenrovik.UModeler.Models;

namespace Zenrovik.UModeler.UI
{
    internal sealed class ApplicationServiceCollection : OrderedDictionary, IDisposable
    {
        private readonly Application application;
        /// <summary>
        /// The IApplicationService objects themselves, in creation order. Dispose reads this array;
        /// the objects their Create calls returned are not kept here.
        /// </summary>
        private readonly IApplicationService[] applicationServices;

        public ApplicationServiceCollection(Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }

            // A null Scope matches any application and an empty Platforms array matches every
            // platform. For example, a service whose Scope is a base class of the application's
            // type is kept.
            var services = StartupAssemblies.Items.SelectMany(a => a.GetTypes(),
                                                              (assembly, type) => new { assembly, type })
                                                 .Where(a => a.type.IsClass && a.type.IsAbstract == false && typeof(IApplicationService).IsAssignableFrom(a.type))
                                                 .Select(a => new { a, attribute = Attribute.GetCustomAttribute(a.type, typeof(ApplicationServiceAttribute)) as ApplicationServiceAttribute })
                                                 .Where(a => a.attribute != null)
                                                 .Where(a => a.attribute.Scope == null || a.attribute.Scope.IsAssignableFrom(application.GetType()))
                                                 .Where(a => a.attribute.Platforms.Length == 0 || a.attribute.Platforms.Contains(UnityEngine.Application.platform))
                                                 .OrderBy(a => a.attribute.Order)
                                                 .Select(a => new { attribute = a.attribute, type = a.a.type });

            var serviceList = new List<IApplicationService>(services.Count());

            foreach (var service in services)
            {
                // Relies on a public parameterless constructor, which Activator.CreateInstance
                // needs.
                var instance = Activator.CreateInstance(service.type) as IApplicationService;
                // With no ServiceTypes listed, the result is registered under the concrete service
                // class.
                var serviceTypes = service.attribute.ServiceTypes.Length == 0 ? new Type[] { instance.GetType() } : service.attribute.ServiceTypes;
                var application_service = instance.Create(application);
                // OrderedDictionary.Add throws on a duplicate key, so two services that register
                // the same Type stop construction at the second one.
                RegisterService(instance, serviceTypes, application_service, service.attribute.AllowNull);

                if (service.attribute.ElementType != null)
                {
                    RegisterElement(instance, service.attribute.ElementType, application_service, service.attribute.AllowNull);
                }
                serviceList.Add(instance);
            }
            applicationServices = serviceList.ToArray();
            this.application = application;
        }

        public void Dispose()
        {
            // Reverse order, so services created later are disposed before the ones they may
            // depend on. Only instances that implement IDisposable are disposed.
            for (var i = applicationServices.Length - 1; i >= 0; i--)
            {
                if (applicationServices[i] is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns null when the type is not registered. When serviceType is itself enumerable, the
        /// IEnumerable&lt;serviceType&gt; entry filled by RegisterElement is checked first and
        /// returned if present.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (typeof(IEnumerable).IsAssignableFrom(serviceType))
            {
                var enumerable_type = typeof(IEnumerable<>).MakeGenericType(serviceType);
                if (this.Contains(enumerable_type))
                {
                    return this[enumerable_type];
                }
            }

            if (this.Contains(serviceType))
            {
                return this[serviceType];
            }
            return null;
        }

        /// <summary>
        /// Registers the created object under each requested type that it can be assigned to. A
        /// type it cannot be assigned to is logged as an error and skipped, and the other types are
        /// still registered. A null object registers nothing; AllowNull only decides whether this
        /// is logged as a warning or as an error.
        /// </summary>
        private void RegisterService(IApplicationService service, Type[] serviceTypes, object instance, bool allowNull)
        {
            if (instance != null)
            {
                for (int i = 0; i < serviceTypes.Length; i++)
                {
                    var serviceType = serviceTypes[i];
                    if (serviceType.IsAssignableFrom(instance.GetType()))
                    {
                        UMLogger.Debug(string.Format("service: {0} = {1}", serviceType, instance), "Application");
                        this.Add(serviceType, instance);
                    }
                    else
                    {
                        UMLogger.Error(string.Format("Instance '{0}' cannot be used as Type '{1}'.", instance, serviceType));
                    }
                }
            }
            else
            {
                if (allowNull)
                {
                    UMLogger.Warning(string.Format("Application Service '{0}' is null.", service));
                }
                else
                {
                    UMLogger.Error(string.Format("Application Service '{0}' cannot be null.", service));
                }
            }
        }

        /// <summary>
        /// Gathers objects from several services into one List&lt;elementService&gt;, stored under
        /// IEnumerable&lt;elementService&gt;. The first contributor creates the list and later ones
        /// append to it in creation order.
        /// </summary>
        private void RegisterElement(IApplicationService service, Type elementService, object instance, bool allowNull)
        {
            if (instance != null)
            {
                var enumerableType = typeof(IEnumerable<>).MakeGenericType(elementService);
                if (this.Contains(enumerableType) == false)
                {
                    var listType = typeof(List<>).MakeGenericType(elementService);
                    this.Add(enumerableType, Activator.CreateInstance(listType));
                }

                (this[enumerableType] as IList).Add(instance);
            }
            else
            {
                if (allowNull)
                {
                    UMLogger.Warning(string.Format("Application Service '{0}' is null.", service));
                }
                else
                {
                    UMLogger.Error(string.Format("Application Service '{0}' cannot be null.", service));
                }
            }
        }
    }
}

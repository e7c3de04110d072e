/*
 * Marks a class as an application service and describes how it is offered: the service types it
 * provides, plus its scope, order, null allowance, element type and platforms.
 */
using System;
using UnityEngine;

namespace Zenrovik.UModeler.UI
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationServiceAttribute : Attribute
    {
        private RuntimePlatform[] platforms = new RuntimePlatform[0];

        /// <summary>
        /// Called with no types, params yields an empty array; only an explicit null throws.
        /// </summary>
        public ApplicationServiceAttribute(params Type[] serviceTypes)
        {
            this.ServiceTypes = serviceTypes ?? throw new ArgumentNullException(nameof(serviceTypes));
        }

        public Type[] ServiceTypes { get; }

        public Type Scope { get; set; }

        public int Order { get; set; }

        public bool AllowNull { get; set; }

        public Type ElementType { get; set; }

        public RuntimePlatform[] Platforms
        {
            get { return this.platforms; }
            // Null is rejected; the default is an empty array.
            set { this.platforms = value ?? throw new ArgumentNullException(nameof(value)); }
        }
    }
}

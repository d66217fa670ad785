// Stand-in for the maker's integration bridge framework (Alvovio.CSM.IntegrationServices.Support):
// only the attribute that marks a service contract with its protocol name and implementation
// class, which a host reads to open the service.
using System;

namespace Alvovio.CSM.IntegrationServices.Support
{
    [AttributeUsage(AttributeTargets.Interface, AllowMultiple = false)]
    public sealed class IntegrationBridgeAttribute : Attribute
    {
        public IntegrationBridgeAttribute(string protocolName, string implementationTypeName)
        {
            ProtocolName = protocolName;
            ImplementationTypeName = implementationTypeName;
        }

        public string ProtocolName { get; private set; }

        /// <summary>The implementation class as an assembly-qualified type name.</summary>
        public string ImplementationTypeName { get; private set; }

        public bool IsPublic { get; set; }

        public string Customizer { get; set; }

        public string Namespace { get; set; }
    }
}

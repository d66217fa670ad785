// The integration services' host example: plays the part of the RAM application server, which
// hosts the integration bridges. For each contract of RAM.IntegrationServices.Interfaces it reads
// the IntegrationBridge attribute, loads the implementation class the attribute names and opens a
// ServiceHost for it at http://127.0.0.1:<port>/RAMServices/<protocol>.
//
// A Windows-authenticating host gives each call the caller's Windows identity, which the services
// read from ServiceSecurityContext.Current. Mono's WCF authenticates no caller (Current stays
// null, and its WindowsIdentity is not implemented), so this host supplies them itself: each call
// runs with the identity of the user the host runs as, the caller on this machine.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IdentityModel.Policy;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Alvovio.CSM.IntegrationServices.Support;
using HarmonyLib;
using RAM.IntegrationServices.Interfaces;

namespace IntegrationHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: IntegrationHost <port>");
                return 2;
            }

            CallerIdentity.Install();
            var hosts = new List<ServiceHost>();
            foreach (Type contract in typeof(IRAMUserService).Assembly.GetTypes())
            {
                var bridge = contract.GetCustomAttribute<IntegrationBridgeAttribute>();
                if (bridge == null)
                    continue;
                Type implementation = Type.GetType(bridge.ImplementationTypeName, true);
                var address = new Uri(string.Format("http://127.0.0.1:{0}/RAMServices/{1}", port, bridge.ProtocolName));
                var host = new ServiceHost(implementation, address);
                var binding = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue };
                host.AddServiceEndpoint(contract, binding, string.Empty).Behaviors.Add(new CallerIdentity());
                host.Open();
                hosts.Add(host);
                Console.WriteLine("{0} at {1}", bridge.ProtocolName, address);
            }

            Console.WriteLine("ready");
            // Runs until its input closes.
            Console.In.ReadToEnd();
            hosts.ForEach(h => h.Close());
            return 0;
        }
    }

    /// <summary>Gives each call of an endpoint the caller's Windows identity in ServiceSecurityContext.</summary>
    public sealed class CallerIdentity : IEndpointBehavior, ICallContextInitializer
    {
        [ThreadStatic]
        private static WindowsIdentity _caller;

        private static readonly ServiceSecurityContext Context = new ServiceSecurityContext(new ReadOnlyCollection<IAuthorizationPolicy>(new List<IAuthorizationPolicy>()));

        /// <summary>Makes ServiceSecurityContext.Current and its WindowsIdentity answer with the call's identity.</summary>
        public static void Install()
        {
            var harmony = new Harmony("IntegrationHost.CallerIdentity");
            harmony.Patch(AccessTools.PropertyGetter(typeof(ServiceSecurityContext), "Current"), new HarmonyMethod(typeof(CallerIdentity), "CurrentPrefix"));
            harmony.Patch(AccessTools.PropertyGetter(typeof(ServiceSecurityContext), "WindowsIdentity"), new HarmonyMethod(typeof(CallerIdentity), "WindowsIdentityPrefix"));
        }

        private static bool CurrentPrefix(ref ServiceSecurityContext __result)
        {
            __result = _caller == null ? null : Context;
            return false;
        }

        private static bool WindowsIdentityPrefix(ref WindowsIdentity __result)
        {
            __result = _caller;
            return false;
        }

        public object BeforeInvoke(InstanceContext instanceContext, IClientChannel channel, Message message)
        {
            _caller = WindowsIdentity.GetCurrent();
            return null;
        }

        public void AfterInvoke(object correlationState)
        {
            _caller = null;
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            foreach (DispatchOperation operation in endpointDispatcher.DispatchRuntime.Operations)
                operation.CallContextInitializers.Add(this);
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }
        public void Validate(ServiceEndpoint endpoint) { }
    }
}

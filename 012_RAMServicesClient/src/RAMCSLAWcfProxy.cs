/*
 * Supplies the CSLA data portal with a WCF channel factory for the net.tcp WcfPortal endpoint of
 * an application server. GetChannelFactory reads the host and port through the virtual
 * GetAppServerName and GetAppServerPort, each of which falls back to a default when its
 * appSettings entry is missing or empty. It then builds the address and an SPN identity, and
 * raises the serializer's object graph limit on every contract operation. Subclasses can override
 * the two lookups to point the portal elsewhere without touching the factory code.
 */
using System;
using System.Configuration;

using Csla;
using Csla.Server;
using Csla.Core;
using Csla.Data;
using Csla.Server.Hosts;
using Csla.Serialization.Mobile;
using Csla.DataPortalClient;

using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Channels;

using System.Security.Principal;
using Alvovio.Logging;
using System.ServiceModel.Description;

namespace RAMServices.Client
{
    public class RAMCSLAWcfProxy : Csla.DataPortalClient.WcfProxy
    {
        protected override ChannelFactory<IWcfPortal> GetChannelFactory()
        {
            try
            {
                LogSingleton.Log.Verbose("Creating CSLA channel factory");

                // get our application server options
                string hostName = GetAppServerName();
                string port = GetAppServerPort();
                LogSingleton.Log.Verbose("Host = {0} , Port = {1}" , hostName , port);

                // build net.tcp url
                string address = string.Format("net.tcp://{0}:{1}/WcfPortal", hostName, port);

                // create binding
                NetTcpBinding binding = new NetTcpBinding("NetTcpBinding_IWcfPortal");
                // Security and quotas come from the config section named NetTcpBinding_IWcfPortal,
                // and the constructor fails if that section is absent; only the open timeout is
                // forced here, to one minute.
                binding.OpenTimeout = new TimeSpan(0, 1, 0);

                // create endpoint
                string serverSPN = ConfigurationManager.AppSettings["ServerSPN"];
                string spn = string.Empty;
                // The SPN is the ServerSPN setting plus the host, e.g. ServerSPN HostSvc and host
                // WS01 give HostSvc/WS01; without the setting, a fixed service prefix is joined to
                // the host the same way.
                if (!string.IsNullOrEmpty(serverSPN))
                {
                    spn = serverSPN + "/" + hostName;
                }
                else
                {
                    spn = "Alvovio.CSM.RAMServer/" + hostName;
                }
                // Under Windows authentication, WCF checks the server's identity against this SPN.
                EndpointIdentity epi = EndpointIdentity.CreateSpnIdentity(spn);
                EndpointAddress endpoint = new EndpointAddress(new Uri(address), epi);
                LogSingleton.Log.Verbose("Address : {0}", address);
                LogSingleton.Log.Verbose("SPN : {0}", spn);

                // return channel factory
                LogSingleton.Log.Verbose("Creating channel factory for IWCFPortal");
                ChannelFactory<IWcfPortal> cf = new ChannelFactory<IWcfPortal>(binding, endpoint);
                // Each operation's item limit is lifted to Int32.MaxValue so that large object
                // graphs returned by the portal are not rejected at the serializer's default
                // count.
                foreach (OperationDescription op in cf.Endpoint.Contract.Operations)
                {
                    DataContractSerializerOperationBehavior dataContractBehavior =
                        op.Behaviors.Find<DataContractSerializerOperationBehavior>();
                    if (dataContractBehavior == null)
                    {
                        // Mono's WCF adds no serializer behaviour by default: one is added so the quota is raised.
                        dataContractBehavior = new DataContractSerializerOperationBehavior(op);
                        op.Behaviors.Add(dataContractBehavior);
                    }
                    dataContractBehavior.MaxItemsInObjectGraph = Int32.MaxValue;
                }
                return cf;
            }
            catch(Exception ex)
            {
                // The error is logged twice, once as the message and once in full, and then
                // rethrown with throw; so the original stack trace is kept.
                LogSingleton.Log.Error("Exception occurred for creating CSLA channel factory : {0}" , ex.Message);
                LogSingleton.Log.Error(ex);
                throw;
            }
        }

        protected override IWcfPortal GetProxy(ChannelFactory<IWcfPortal> cf)
        {
            return base.GetProxy(cf);
        }

        /// <summary>
        /// Returns application server name.
        /// </summary>
        /// <returns>Application server name.</returns>
        public virtual string GetAppServerName()
        {
            string appServer = System.Configuration.ConfigurationManager.AppSettings["Hostname"];
            if (string.IsNullOrEmpty(appServer))
            {
                // A missing or empty Hostname setting means the portal is assumed to run on this
                // machine.
                appServer = System.Environment.MachineName;
            }
            return appServer;
        }

        /// <summary>
        /// Returns application server port name.
        /// </summary>
        /// <returns>Application server port.</returns>
        public virtual string GetAppServerPort()
        {
            string port = System.Configuration.ConfigurationManager.AppSettings["Port"];
            if (string.IsNullOrEmpty(port))
            {
                // The port stays as text and is not checked; a non-numeric value only fails when
                // the Uri is parsed in GetChannelFactory, inside its logging catch.
                port = "1977";
            }
            return port;
        }

        /// <summary>
        /// Returns the application server name and port 
        /// delimited by a colon. (Server:Port)
        /// </summary>
        /// <returns>Application Server name and port.</returns>
        public virtual string GetAppServerNameAndPort()
        {
            string appServer = GetAppServerName();
            string port = GetAppServerPort();
            // Uses the same lookups and defaults as the factory, e.g. WS01:1977 when neither
            // setting is present.
            appServer = string.Format("{0}:{1}", appServer, port);
            return appServer;
        }
    }
}

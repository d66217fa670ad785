/*
 * Checks which server address each service proxy of RAMClient dials and how its channels are set
 * up, without any real server. AddressDialledBy opens a loopback listener on a free port and runs
 * one service getter on a background task. It reads the first bytes the client sends, closes the
 * connection so the call fails, and pulls the dialled address out of that preamble. The other
 * tests inspect channels that are never opened, and the channel factory of a data-portal proxy
 * subclass.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using Csla.Server.Hosts;
using RAMServices.Client;
using Xunit;

namespace RAM.Tests
{
    /// <summary>
    /// The RAM server client. The RAM server isn't here: each service call is followed to the
    /// socket it opens, where the net.tcp preamble names the address it was sent to.
    /// </summary>
    public class RAMClientTests
    {
        /// <summary>Reads the address in the net.tcp preamble that the getter's first call sends.</summary>
        static string AddressDialledBy(Func<RAMClient, object> service)
        {
            // Port 0 lets the system pick a free port, so parallel runs do not collide on a fixed
            // one.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The call blocks until the server answers, so it runs on a background task while this
            // thread accepts the connection.
            var call = Task.Run(() => service(new RAMClient("127.0.0.1", port)));
            using (Socket socket = listener.AcceptSocket())
            {
                // Without a timeout, Receive would wait forever if the client connected but sent
                // nothing.
                socket.ReceiveTimeout = 10000;
                var buffer = new byte[512];
                int read = socket.Receive(buffer);
                listener.Stop();
                socket.Close();
                // No reply is ever sent, so the background call has to fail; waiting for it also
                // keeps each call from outliving its iteration.
                Assert.ThrowsAny<Exception>(() => call.GetAwaiter().GetResult());
                // The Via record: its length in one byte, then the address.
                int via = Encoding.ASCII.GetString(buffer, 0, read).IndexOf("net.tcp://");
                return Encoding.UTF8.GetString(buffer, via, buffer[via - 1]).Replace("127.0.0.1:" + port, "host:port");
            }
        }

        [Fact]
        public void EachServiceIsReachedAtItsOwnPathOnTheServer()
        {
            // Each getter gets its own listener and port, so one service's connection cannot
            // answer for another.
            Assert.Equal("net.tcp://host:port/users", AddressDialledBy(c => c.UserService));
            Assert.Equal("net.tcp://host:port/storage", AddressDialledBy(c => c.StorageService));
            Assert.Equal("net.tcp://host:port/reports", AddressDialledBy(c => c.ReportsService));
            Assert.Equal("net.tcp://host:port/FileRepository", AddressDialledBy(c => c.FileRepositoryService));
            Assert.Equal("net.tcp://host:port/RAMConfiguration", AddressDialledBy(c => c.ConfigurationService));
            Assert.Equal("net.tcp://host:port/Invitation", AddressDialledBy(c => c.InvitationService));
            Assert.Equal("net.tcp://host:port/Schedule", AddressDialledBy(c => c.ScheduleService));
            Assert.Equal("net.tcp://host:port/PurgeDataService", AddressDialledBy(c => c.PurgeService));
            Assert.Equal("net.tcp://host:port/InvitationDelegation", AddressDialledBy(c => c.DelegationService));
        }

        [Fact]
        public void ChannelsWithoutATokenCarryTheServerAddressAndItsServicePrincipalName()
        {
            // The listener only reserves a free port; these channels are created but never opened,
            // so it is stopped without accepting anything.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var client = new RAMClient("127.0.0.1", port);

            var webUri = (IClientChannel)client.WebURIService;
            var multimedia = (IClientChannel)client.MultimediaFileManagerService;
            listener.Stop();

            Assert.Equal(new Uri("net.tcp://127.0.0.1:" + port + "/WebURIProviderService"), webUri.RemoteAddress.Uri);
            Assert.Equal(new Uri("net.tcp://127.0.0.1:" + port + "/MultimediaFileManager"), multimedia.RemoteAddress.Uri);
            Assert.Equal("Alvovio.CSM.RAMServer/127.0.0.1", webUri.RemoteAddress.Identity.IdentityClaim.Resource);
            // A second read of the property gives the same channel instance, not a new one.
            Assert.Same(multimedia, client.MultimediaFileManagerService);
            // The static binding accepts messages of any size up to the largest int.
            Assert.Equal(int.MaxValue, RAMClient.GetBinding().MaxReceivedMessageSize);
        }

        /// <summary>
        /// A subclass of the proxy, giving the test access to the channel factory its base class
        /// builds.
        /// </summary>
        sealed class PortalClient : RAMCSLAWcfProxy
        {
            public ChannelFactory<IWcfPortal> Factory()
            {
                return GetChannelFactory();
            }
        }

        [Fact]
        public void TheDataPortalChannelUsesTheConfiguredServerAndBinding()
        {
            // No server is named here, so the address below comes from the proxy's own
            // configuration.
            ChannelFactory<IWcfPortal> factory = new PortalClient().Factory();

            Assert.Equal(new Uri("net.tcp://ramserver.example.test:4530/WcfPortal"), factory.Endpoint.Address.Uri);
            Assert.Equal("Alvovio.CSM.RAMServer/ramserver.example.test", factory.Endpoint.Address.Identity.IdentityClaim.Resource);
            Assert.Equal(2147483647, ((NetTcpBinding)factory.Endpoint.Binding).MaxReceivedMessageSize);
            Assert.Equal(TimeSpan.FromMinutes(1), factory.Endpoint.Binding.OpenTimeout);
            // The object-graph limit is checked on every contract operation, since the behaviour
            // is set per operation.
            foreach (var operation in factory.Endpoint.Contract.Operations)
                Assert.Equal(int.MaxValue, operation.Behaviors.Find<System.ServiceModel.Description.DataContractSerializerOperationBehavior>().MaxItemsInObjectGraph);
        }
    }
}

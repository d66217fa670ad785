/*
 * Gives callers lazily built WCF net.tcp channels to a set of remote services on one Host and
 * Port, and keeps a shared Windows identity and security token in step across them. Most service
 * properties reuse their cached channel while a ping succeeds. Otherwise they build a new channel
 * with the maximum-quota binding from GetBinding and a server SPN identity, store it, and call
 * RequestToken. RequestToken gets a token from the new channel, then one from the users service,
 * and stores the latter through the Token setter, which copies it to most cached channels.
 * LoginWithCredentials follows the same path for an explicit identity, and Dispose drops the
 * cached references so the next property read reconnects.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Security.Principal;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting;
using RAMServices.Definitions;
using RAM.IntegrationServices.Interfaces;
using Alvovio.Logging;

namespace RAMServices.Client
{
    public class RAMClient
    {
        /// <summary>
        /// Set to true after each successful users token, by both LoginWithCredentials and
        /// RequestToken.
        /// </summary>
        private bool _isWorking;
        private IRAMServicesFactory factory;
        private IUserService _users;
        private IStorageService _storage;
        private IReportsService _reports;
        private IConfigurationService _configuration;
        private IFileRepositoryService _filerePository;
        private IRAMServicesInvitation _invitation;
        private IRAMServicesSchedule _schedule;
        private IPurgeDataService _purgeservice;
        private IMultimediaFileManager _multimediafilemgrservice;
        private IDelegationService _delegationInvitatoinservice;

        /// <summary>
        /// Host and Port are read each time a channel is built. Changing them affects only channels
        /// created afterwards; a cached channel keeps its old address until it fails a ping or
        /// Dispose clears it.
        /// </summary>
        public string Host = "localhost";
        public int Port = 1977;
        /// <summary>
        /// Starts as the identity of the thread or process that constructs the client.
        /// </summary>
        private WindowsIdentity _identity = WindowsIdentity.GetCurrent();
        /// <summary>
        /// Placeholder token that Status reports until a successful token request replaces it.
        /// </summary>
        private SecureRAMServiceToken _token = new SecureRAMServiceToken(false, "Disconnected");

        /// <summary>
        /// Defaults to port 1977 on the local machine.
        /// </summary>
        public RAMClient() : this("localhost", 1977) { }

        public RAMClient(string host, int port)
        {
            // When no principal has been set explicitly, threads in this application domain then
            // see a WindowsPrincipal as their current principal.
            AppDomain.CurrentDomain.SetPrincipalPolicy(System.Security.Principal.PrincipalPolicy.WindowsPrincipal);
            // No channel exists yet, so the Identity setter only stores the value here.
            Identity = WindowsIdentity.GetCurrent();
            Host = host;
            Port = port;
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// Disposes the service connections.
        /// </summary>
        public void Dispose()
        {
            // Only references are cleared; no channel is closed or aborted here. The multimedia
            // and delegation fields are left as they are, and the next read of any other service
            // property builds and authenticates a fresh channel.
            _users = null;
            _storage = null;
            _reports = null;
            _filerePository = null;
            _configuration = null;
            _invitation = null;
            _schedule = null;
            _purgeservice = null;
            // Token is cleared last. By then only the delegation and multimedia fields can still
            // hold channels, so the setter pushes null only to a cached delegation channel. Status
            // dereferences Token, so it needs a new token before it is read again.
            Token = null;
        }

        /// <summary>
        /// The token is requested with the given identity on the channels. If the users service is
        /// not working, this throws instead of logging in.
        /// </summary>
        public void LoginWithCredentials(WindowsIdentity identity)
        {
            try
            {
                // Reading UserService may itself build the channel and request a token, and it
                // throws if that fails.
                if (UserService == null)
                {
                    throw new Exception("Unable to connect to remote Users object");
                }
                else
                {
                    // The identity is set after the users channel exists, so the setter also
                    // reaches _users and the other cached channels before the new token is
                    // requested.
                    Identity = identity;
                    if (UserService.IsServiceWorking())
                    {
                        // The token is requested for the local address from GetIPAddress. On
                        // success, the Token setter copies it to the cached channels.
                        SecureRAMServiceToken token = _users.RequestToken(GetIPAddress());
                        if (token.IsSuccessful)
                        {
                            Token = token;
                            _isWorking = true;
                        }
                        else
                        {
                            throw new Exception(token.ErrorMessage);
                        }
                    }
                    else
                    {
                        throw new Exception("Remote Users service is not working");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure from the steps above reaches the caller; nothing is logged here.
                throw ex;
            }
        }

        /// <summary>
        /// Pings a channel. Only an exception counts as disconnected: the reply of IsServiceWorking
        /// is discarded, so a reply of false still gives true.
        /// </summary>
        private bool CheckIfConnected(IBaseService service)
        {
            try
            {
                if (service == null) return false;
                service.IsServiceWorking();
                LogSingleton.Instance["WCFClient"].Verbose("Service is working");
                return true;
            }
            catch (Exception ex)
            {
                LogSingleton.Instance["WCFClient"].Warning("Exception occurred for service: {0}", ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Callers store the new channel in its field before calling. That way the Token setter
        /// reaches it, and for the users channel the UserService read below finds the cached
        /// channel instead of building another.
        /// </summary>
        private void RequestToken(IBaseService service)
        {
            if (service == null) { throw new ArgumentNullException("service"); }

            LogSingleton.Instance["WCFClient"].Verbose("Requesting token for IP Address : {0}", GetIPAddress());
            SecureRAMServiceToken token = service.RequestToken(GetIPAddress());
            if (token.IsSuccessful)
            {
                LogSingleton.Instance["WCFClient"].Verbose("Token request successful, checking user service token");
                // If the users service replies false, the method returns without error and without
                // changing Token, so the first token is discarded.
                if (UserService.IsServiceWorking())
                {
                    SecureRAMServiceToken userToken = _users.RequestToken(GetIPAddress());
                    if (userToken.IsSuccessful)
                    {
                        LogSingleton.Instance["WCFClient"].Verbose("Token request successful");
                        // The shared token is the one from the users service, not the one just
                        // obtained from the given service.
                        Token = userToken;
                        _isWorking = true;
                    }
                    else
                    {
                        LogSingleton.Instance["WCFClient"].Error(userToken.ErrorMessage);
                        throw new Exception(userToken.ErrorMessage);
                    }
                }
            }
            else
            {
                LogSingleton.Instance["WCFClient"].Error(token.ErrorMessage);
                throw new Exception(token.ErrorMessage);
            }
        }

        private string GetRPCPath(string ClassName)
        {
            return string.Format("rpc://{0}:{1}/{2}", Host, Port, ClassName); 
        }

        /// <summary>
        /// Returns whichever address the resolver lists first for the local host name. Any
        /// exception, including one from an empty address list, falls back to "localhost".
        /// </summary>
        private string GetIPAddress()
        {
            try
            {
                IPHostEntry ipho = Dns.GetHostByName(Dns.GetHostName());
                IPAddress[] ipaddr = ipho.AddressList;
                return ipaddr[0].ToString();
            }
            catch
            {
                return "localhost";
            }
        }

        #region "Properties"
        /// <summary>
        /// Checks six services in a fixed order: users, storage, reports, schedule, file
        /// repository, configuration. Reading each property may rebuild its channel and request a
        /// new token, so this check can change Token. Invitation, purge, delegation and multimedia
        /// are not checked.
        /// </summary>
        public bool IsServiceWorking
        {
            get
            {
                bool isWorking = true;

                try
                {
                    // Because of the short-circuit &&, once a service replies false the later
                    // properties are not read at all. The result stays false to the end.
                    isWorking = isWorking && UserService.IsServiceWorking();
                }
                catch (Exception ex1)
                {
                    LogSingleton.Instance["WCFClient"].Error("User Service is not running");
                    LogSingleton.Instance["WCFClient"].Error(ex1);
                    return false;
                }

                try
                {
                    isWorking = isWorking && StorageService.IsServiceWorking();
                }
                catch (Exception ex1)
                {
                    LogSingleton.Instance["WCFClient"].Error("Storage Service is not running");
                    LogSingleton.Instance["WCFClient"].Error(ex1);
                    return false;
                }

                try
                {
                    isWorking = isWorking && ReportsService.IsServiceWorking();
                }
                catch (Exception ex1)
                {
                    LogSingleton.Instance["WCFClient"].Error("Reports Service is not running");
                    LogSingleton.Instance["WCFClient"].Error(ex1);
                    return false;
                }

                try
                {
                    isWorking = isWorking && ScheduleService.IsServiceWorking();
                }
                catch (Exception ex1)
                {
                    LogSingleton.Instance["WCFClient"].Error("Schedule Service is not running");
                    LogSingleton.Instance["WCFClient"].Error(ex1);
                    return false;
                }

                try
                {
                    isWorking = isWorking && FileRepositoryService.IsServiceWorking();
                }
                catch (Exception ex1)
                {
                    LogSingleton.Instance["WCFClient"].Error("File Repository Service is not running");
                    LogSingleton.Instance["WCFClient"].Error(ex1);
                    return false;
                }

                try
                {
                    isWorking = isWorking && ConfigurationService.IsServiceWorking();
                }
                catch (Exception ex1)
                {
                    LogSingleton.Instance["WCFClient"].Error("Configuration Service is not running");
                    LogSingleton.Instance["WCFClient"].Error(ex1);
                    return false;
                }
                // True only if all six services replied true without throwing.
                return isWorking;
            }
        }

        /// <summary>
        /// Reads the message of the current token. Before any login, that is the placeholder set at
        /// construction.
        /// </summary>
        public string Status
        {
            get
            {
                return Token.ErrorMessage;
            }
        }

        /// <summary>
        /// The setter stores the identity and then copies it to each of eight cached channels. Each
        /// copy sits in its own try, so a failure on one channel neither stops the rest nor reaches
        /// the caller. The delegation and multimedia channels are not updated.
        /// </summary>
        public WindowsIdentity Identity
        {
            get
            {
                return _identity;
            }
            set
            {
                _identity = value;

                try
                {
                    if (_users != null) _users.Identity = value;
                }
                catch { }
                try
                {
                    if (_storage != null) _storage.Identity = value;
                }
                catch { }
                try
                {
                    if (_reports != null) _reports.Identity = value;
                }
                catch { }
                try
                {
                    if (_configuration != null) _configuration.Identity = value;
                }
                catch { }
                try
                {
                    if (_filerePository != null) _filerePository.Identity = value;
                }
                catch { }
                try
                {
                    if (_invitation != null) _invitation.Identity = value;
                }
                catch { }
                try
                {
                    if (_schedule != null) _schedule.Identity = value;
                }
                catch { }
                try
                {
                    if (_purgeservice != null) _purgeservice.Identity = value;
                }
                catch { }
            }
        }

        public SecureRAMServiceToken Token
        {
            get
            {
                return _token;
            }
            // The token is propagated with the same per-channel swallow as Identity. The
            // multimedia channel is not updated here.
            set
            {
                _token = value;

                try
                {
                    if (_users != null) _users.Token = value;
                }
                catch { }
                try
                {
                    if (_storage != null) _storage.Token = value;
                }
                catch { }
                try
                {
                    if (_reports != null) _reports.Token = value;
                }
                catch { }
                try
                {
                    if (_configuration != null) _configuration.Token = value;
                }
                catch { }
                try
                {
                    if (_filerePository != null) _filerePository.Token = value;
                }
                catch { }
                try
                {
                    if (_invitation != null) _invitation.Token = value;
                }
                catch { }
                try
                {
                    if (_schedule != null) _schedule.Token = value;
                }
                catch { }
                try
                {
                    if (_purgeservice != null) _purgeservice.Token = value;
                }
                catch { }
                // The delegation channel receives the token here, although the Identity setter
                // skips it.
                try
                {
                    if (_delegationInvitatoinservice != null) _delegationInvitatoinservice.Token = value;
                }
                catch { }
            }
        }

        /// <summary>
        /// Builds the users channel on first use or after a failed ping, then requests a token
        /// through it. Every later token request in this class goes through this property.
        /// </summary>
        public IUserService UserService
        {
            get
            {
                if (_users == null || !CheckIfConnected(_users))
                {
                    string url = string.Format("net.tcp://{0}:{1}/users", Host, Port);
                    NetTcpBinding binding = GetBinding();
                    // Example: a ServerSPN setting of "HOST" with Host "srv1" gives "HOST/srv1". A
                    // missing or empty setting falls back to the fixed prefix below.
                    string serverSPN = ConfigurationSettings.AppSettings.Get("ServerSPN");
                    string spn = string.Empty;
                    if (!string.IsNullOrEmpty(serverSPN))
                    {
                        spn = serverSPN + "/" + Host;
                    }
                    else
                    {
                        spn = "Alvovio.CSM.RAMServer/" + Host;
                    }
                    // The SPN is the identity that Windows transport security expects the server
                    // to present when the channel authenticates.
                    EndpointIdentity epi = EndpointIdentity.CreateSpnIdentity(spn);
                    EndpointAddress ep = new EndpointAddress(new Uri(url), epi);
                    ChannelFactory<IUserService> cf = new ChannelFactory<IUserService>(binding, ep);
                    // Only this getter raises MaxItemsInObjectGraph. The other service channels
                    // keep whatever limit the framework applies to their serializer.
                    foreach (System.ServiceModel.Description.OperationDescription op in cf.Endpoint.Contract.Operations)
                    {
                        System.ServiceModel.Description.DataContractSerializerOperationBehavior dataContractBehavior =
                            op.Behaviors.Find<System.ServiceModel.Description.DataContractSerializerOperationBehavior>();
                        if (dataContractBehavior == null)
                        {
                            // Mono's WCF adds no serializer behaviour by default: one is added so the quota is raised.
                            dataContractBehavior = new System.ServiceModel.Description.DataContractSerializerOperationBehavior(op);
                            op.Behaviors.Add(dataContractBehavior);
                        }
                        dataContractBehavior.MaxItemsInObjectGraph = Int32.MaxValue;
                    }
                    // The field must be assigned before RequestToken. RequestToken reads
                    // UserService and _users, and with the field still null that read would start
                    // building another users channel.
                    _users = cf.CreateChannel();
                    RequestToken(_users);
                }
                return _users;
            }
        }

        public IStorageService StorageService
        {
            get
            {
                if (_storage == null || !CheckIfConnected(_storage))
                {
                    LogSingleton.Instance["WCFClient"].Verbose("Retrieving storage service");
                    string url = string.Format("net.tcp://{0}:{1}/storage", Host, Port);
                    NetTcpBinding binding = GetBinding();
                    string serverSPN = ConfigurationSettings.AppSettings.Get("ServerSPN");
                    string spn = string.Empty;
                    if (!string.IsNullOrEmpty(serverSPN))
                    {
                        spn = serverSPN + "/" + Host;
                    }
                    else
                    {
                        spn = "Alvovio.CSM.RAMServer/" + Host;
                    }
                    EndpointIdentity epi = EndpointIdentity.CreateSpnIdentity(spn);
                    EndpointAddress ep = new EndpointAddress(new Uri(url), epi);
                    ChannelFactory<IStorageService> cf = new ChannelFactory<IStorageService>(binding, ep);
                    _storage = cf.CreateChannel();
                    // The channel is stored before the token request, so the Token setter copies
                    // the new token to it as well.
                    RequestToken(_storage);
                }
                return _storage;
            }
        }

        /// <summary>
        /// Creates a net.tcp binding with raised quotas for large messages.
        /// </summary>
        public static NetTcpBinding GetBinding()
        {
            // These binding properties MUST be increased for large messages
            NetTcpBinding binding = new NetTcpBinding();
            // Reader quotas are lifted so large strings and arrays in replies are not rejected
            // while being deserialized.
            binding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
            binding.ReaderQuotas.MaxBytesPerRead = Int32.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
            binding.ReaderQuotas.MaxNameTableCharCount = Int32.MaxValue;
            binding.MaxBufferPoolSize = Int32.MaxValue;
            // In buffered transfer mode, MaxBufferSize must equal MaxReceivedMessageSize, and both
            // are set to Int32.MaxValue here.
            binding.MaxBufferSize = Int32.MaxValue;
            binding.MaxReceivedMessageSize = Int32.MaxValue;
            return binding;
        }

        public IReportsService ReportsService
        {
            get
            {
                // Same reuse-or-rebuild rule as StorageService, at the "reports" path.
                if (_reports == null || !CheckIfConnected(_reports))
                {
                    string url = string.Format("net.tcp://{0}:{1}/reports", Host, Port);
                    NetTcpBinding binding = GetBinding();
                    string serverSPN = ConfigurationSettings.AppSettings.Get("ServerSPN");
                    string spn = string.Empty;
                    if (!string.IsNullOrEmpty(serverSPN))
                    {
                        spn = serverSPN + "/" + Host;
                    }
                    else
                    {
                        spn = "Alvovio.CSM.RAMServer/" + Host;
                    }
                    EndpointIdentity epi = EndpointIdentity.CreateSpnIdentity(spn);
                    EndpointAddress ep = new EndpointAddress(new Uri(url), epi);
                    ChannelFactory<IReportsService> cf = new ChannelFactory<IReportsService>(binding, ep);
                    _reports = cf.CreateChannel();
                    RequestToken(_reports);
                }
                return _reports;
            }
        }

        public IFileRepositoryService FileRepositoryService
        {
            get
            {
                // Same reuse-or-rebuild rule, at the "FileRepository" path.
                if (_filerePository == null || !CheckIfConnected(_filerePository))
                {
                    string url = string.Format("net.tcp://{0}:{1}/FileRepository", Host, Port);
                    NetTcpBinding binding = GetBinding();
                    string serverSPN = ConfigurationSettings.AppSettings.Get("ServerSPN");
                    string spn = string.Empty;
                    if (!string.IsNullOrEmpty(serverSPN))
                    {
                        spn = serverSPN + "/" + Host;
                    }
                    else
                    {
                        spn = "Alvovio.CSM.RAMServer/" + Host;
                    }
                    EndpointIdentity epi = EndpointIdentity.CreateSpnIdentity(spn);
                    EndpointAddress ep = new EndpointAddress(new Uri(url), epi);
                    ChannelFactory<IFileRepositoryService> cf = new ChannelFactory<IFileRepositoryService>(binding, ep);
                    _filerePository = cf.CreateChannel();
                    RequestToken(_filerePository);
                }
                return _filerePository;
            }
        }

        public IConfigurationService ConfigurationService
        {
            get
            {
                // Same reuse-or-rebuild rule, at the "RAMConfiguration" path.
                if (_configuration == null || !CheckIfConnected(_configuration))
                {
                    string url = string.Format("net.tcp://{0}:{1}/RAMConfiguration", Host, Port);
                    NetTcpBinding binding = GetBinding();
                    string serverSPN = ConfigurationSettings.AppSettings.Get("ServerSPN");
                    string spn = string.Empty;
                    if (!string.IsNullOrEmpty(serverSPN))
                    {
                        spn = serverSPN + "/" + Host;
                    }
                    else
                    {
                        spn = "Alvovio.CSM.RAMServer/" + Host;
                    }
                    EndpointIdentity epi = EndpointIdentity.CreateSpnIdentity(spn);
                    EndpointAddress ep = new EndpointAddress(new Uri(url), epi);
                    ChannelFactory<IConfigurationService> cf = new ChannelFactory<IConfigurationService>(binding, ep);
                    _configuration = cf.CreateChannel();
                    RequestToken(_configuration);
                }
                return _configuration;
            }
        }

        public IRAMServicesInvitation InvitationService
        {
            get
            {
                // Same reuse-or-rebuild rule, at the "Invitation" path.
                if (_invitation == null || !CheckIfConnected(_invitation))
                {
                    string url = string.Format("net.tcp://{0}:{1}/Invitation", Host, Port);
                    NetTcpBinding binding = GetBinding();
                    string serverSPN = ConfigurationSettings.AppSettings.Get("ServerSPN");
                    string spn = string.Empty;
                    if (!string.IsNullOrEmpty(serverSPN))
                    {
                        spn = serverSPN + "/" + Host;
                    }
                    else
                    {
                        spn = "Alvovio.CSM.RAMServer/" + Host;
                    }
                    EndpointIdentity epi = EndpointIdentity.CreateSpnIdentity(spn);
                    EndpointAddress ep = new EndpointAddress(new Uri(url), epi);
                    ChannelFactory<IRAMServicesInvitation> cf = new ChannelFactory<IRAMServicesInvitation>(binding, ep);
                    _invitation = cf.CreateChannel();
                    RequestToken(_invitation);
                }
                return _invitation;
            }
        }

        /// <summary>
        /// Builds a new factory and channel on every read. Nothing is cached, no token is
        /// requested, and neither the Token nor the Identity setter reaches these channels.
        /// </summary>
        public IWebURIProviderService WebURIService
        {
            get
            {
                string url = string.Format("net.tcp://{0}:{1}/WebURIProviderService", Host, Port);
                NetTcpBinding binding = GetBinding();
                string serverSPN = ConfigurationSettings.AppSettings.Get("ServerSPN");
                string spn = string.Empty;
                if (!string.IsNullOrEmpty(serverSPN))
                {
                    spn = serverSPN + "/" + Host;
                }
                else
                {
                    spn = "Alvovio.CSM.RAMServer/" + Host;
                }
                EndpointIdentity epi = EndpointIdentity.CreateSpnIdentity(spn);
                EndpointAddress ep = new EndpointAddress(new Uri(url), epi);
                ChannelFactory<IWebURIProviderService> cf = new ChannelFactory<IWebURIProviderService>(binding, ep);
                // Lets the server impersonate the caller's Windows identity on this channel.
                cf.Credentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Impersonation;

                return cf.CreateChannel();
            }
        }

        public IRAMServicesSchedule ScheduleService
        {
            get
            {
                // Same reuse-or-rebuild rule, at the "Schedule" path.
                if (_schedule == null || !CheckIfConnected(_schedule))
                {
                    string url = string.Format("net.tcp://{0}:{1}/Schedule", Host, Port);
                    NetTcpBinding binding = GetBinding();
                    string serverSPN = ConfigurationSettings.AppSettings.Get("ServerSPN");
                    string spn = string.Empty;
                    if (!string.IsNullOrEmpty(serverSPN))
                    {
                        spn = serverSPN + "/" + Host;
                    }
                    else
                    {
                        spn = "Alvovio.CSM.RAMServer/" + Host;
                    }
                    EndpointIdentity epi = EndpointIdentity.CreateSpnIdentity(spn);
                    EndpointAddress ep = new EndpointAddress(new Uri(url), epi);

                    ChannelFactory<IRAMServicesSchedule> cf = new ChannelFactory<IRAMServicesSchedule>(binding,ep);
                    _schedule = cf.CreateChannel();
                    RequestToken(_schedule);
                }
                return _schedule;
            }
        }

        public IPurgeDataService PurgeService
        {
            get
            {
                // Same reuse-or-rebuild rule, at the "PurgeDataService" path.
                if (_purgeservice == null || !CheckIfConnected(_purgeservice))
                {
                    string url = string.Format("net.tcp://{0}:{1}/PurgeDataService", Host, Port);
                    NetTcpBinding binding = GetBinding();
                    string serverSPN = ConfigurationSettings.AppSettings.Get("ServerSPN");
                    string spn = string.Empty;
                    if (!string.IsNullOrEmpty(serverSPN))
                    {
                        spn = serverSPN + "/" + Host;
                    }
                    else
                    {
                        spn = "Alvovio.CSM.RAMServer/" + Host;
                    }
                    EndpointIdentity epi = EndpointIdentity.CreateSpnIdentity(spn);
                    EndpointAddress ep = new EndpointAddress(new Uri(url), epi);

                    ChannelFactory<IPurgeDataService> cf = new ChannelFactory<IPurgeDataService>(binding,ep);
                    _purgeservice = cf.CreateChannel();
                    RequestToken(_purgeservice);
                }
                return _purgeservice;
            }
        }

        /// <summary>
        /// Returns the IMultimedia File Manager Service. No need for calling RequestToken like other end points.
        /// </summary>
        public IMultimediaFileManager MultimediaFileManagerService
        {
            get
            {
                // This channel is never pinged, and it is replaced only once it has faulted. No
                // token is requested for it, and Token and Identity updates skip it.
                if (_multimediafilemgrservice == null || ((ICommunicationObject)_multimediafilemgrservice).State == CommunicationState.Faulted)
                {
                    // A faulted channel cannot be closed gracefully, because Close on it throws.
                    // Abort releases it before it is replaced.
                    if (_multimediafilemgrservice != null) ((ICommunicationObject)_multimediafilemgrservice).Abort();
                    string url = string.Format("net.tcp://{0}:{1}/MultimediaFileManager", Host, Port);
                    NetTcpBinding binding = GetBinding();
                    string serverSPN = ConfigurationSettings.AppSettings.Get("ServerSPN");
                    string spn = string.Empty;
                    if (!string.IsNullOrEmpty(serverSPN))
                    {
                        spn = serverSPN + "/" + Host;
                    }
                    else
                    {
                        spn = "Alvovio.CSM.RAMServer/" + Host;
                    }
                    EndpointIdentity epi = EndpointIdentity.CreateSpnIdentity(spn);
                    EndpointAddress ep = new EndpointAddress(new Uri(url), epi);

                    ChannelFactory<IMultimediaFileManager> cf = new ChannelFactory<IMultimediaFileManager>(binding, ep);
                    _multimediafilemgrservice = cf.CreateChannel();
                }
                return _multimediafilemgrservice;
            }
        }

        public IDelegationService DelegationService
        {
            get
            {
                // Same reuse-or-rebuild rule, at the "InvitationDelegation" path. Dispose does not
                // clear this field.
                if (_delegationInvitatoinservice == null || !CheckIfConnected(_delegationInvitatoinservice))
                {
                    LogSingleton.Instance["WCFClient"].Verbose("Retrieving invitation delegation service");
                    string url = string.Format("net.tcp://{0}:{1}/InvitationDelegation", Host, Port);
                    NetTcpBinding binding = GetBinding();
                    string serverSPN = ConfigurationSettings.AppSettings.Get("ServerSPN");
                    string spn = string.Empty;
                    if (!string.IsNullOrEmpty(serverSPN))
                    {
                        spn = serverSPN + "/" + Host;
                    }
                    else
                    {
                        spn = "Alvovio.CSM.RAMServer/" + Host;
                    }
                    EndpointIdentity epi = EndpointIdentity.CreateSpnIdentity(spn);
                    EndpointAddress ep = new EndpointAddress(new Uri(url), epi);

                    ChannelFactory<IDelegationService> cf = new ChannelFactory<IDelegationService>(binding, ep);
                    _delegationInvitatoinservice = cf.CreateChannel();
                    // The field is set first, so the Token setter copies the new shared token to
                    // this channel too.
                    RequestToken(_delegationInvitatoinservice);

                }
                return _delegationInvitatoinservice;
            }
        }

        #endregion
    }
}

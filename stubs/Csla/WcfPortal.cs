// Stand-in for CSLA .NET: the WCF data portal's contract and client proxy base, with the members
// this repository calls. Nothing here selects the proxy: this stand-in's data portal runs locally.
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Csla.Server.Hosts
{
    /// <summary>A data portal call: the operation's object or criteria as serialized bytes.</summary>
    [DataContract]
    public class WcfRequest
    {
        [DataMember]
        public string TypeName { get; set; }

        [DataMember]
        public byte[] Data { get; set; }
    }

    [DataContract]
    public class WcfResponse
    {
        [DataMember]
        public byte[] Data { get; set; }

        [DataMember]
        public string Error { get; set; }
    }

    [ServiceContract]
    public interface IWcfPortal
    {
        [OperationContract]
        WcfResponse Create(WcfRequest request);

        [OperationContract]
        WcfResponse Fetch(WcfRequest request);

        [OperationContract]
        WcfResponse Update(WcfRequest request);

        [OperationContract]
        WcfResponse Delete(WcfRequest request);
    }
}

namespace Csla.DataPortalClient
{
    using Csla.Server.Hosts;

    public class WcfProxy
    {
        /// <summary>By default the client endpoint named WcfDataPortal in the configuration.</summary>
        protected virtual ChannelFactory<IWcfPortal> GetChannelFactory()
        {
            return new ChannelFactory<IWcfPortal>("WcfDataPortal");
        }

        protected virtual IWcfPortal GetProxy(ChannelFactory<IWcfPortal> cf)
        {
            return cf.CreateChannel();
        }
    }
}

// The client of the license web service (WebService.asmx), in the form a service reference gives, with only what is called.
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;

namespace BrimeRo.License.ServiceReference1
{
    [ServiceContract(Namespace = "http://tempuri.org/", ConfigurationName = "ServiceReference1.ServiceSoap")]
    public interface ServiceSoap
    {
        [OperationContract(Action = "http://tempuri.org/ActivateTrialLicense", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        bool ActivateTrialLicense(string appInfo, out string license, out string lastError);
    }

    public partial class ServiceSoapClient : ClientBase<ServiceSoap>, ServiceSoap
    {
        public ServiceSoapClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public bool ActivateTrialLicense(string appInfo, out string license, out string lastError)
        {
            // Called on the UI thread: Mono's HTTP client can post its completion to that blocked thread's
            // SynchronizationContext and wait until the timeout, so the call runs without one.
            SynchronizationContext context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                return base.Channel.ActivateTrialLicense(appInfo, out license, out lastError);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }
    }
}

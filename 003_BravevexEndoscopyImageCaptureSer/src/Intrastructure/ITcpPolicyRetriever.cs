using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Bravevex.Endoscopy.ImageCaptureService.Intrastructure
{
    /// <summary>
    /// Serves the Silverlight socket policy over HTTP.
    /// </summary>
    [ServiceContract]
    public interface ITcpPolicyRetriever
    {
        [OperationContract, WebGet(UriTemplate = "/clientaccesspolicy.xml")]
        Stream GetSilverlightPolicy();
    }
}

/*
 * Serves the socket access-policy XML that lets client origins listed in
 * Settings.PolicyAllowedDomains open TCP sockets to port 4509. The document is built on every call
 * and returned as a UTF-8 stream, with an application/xml content type set on the current web
 * response.
 */
using System.Linq;
using System.Text;

namespace Bravevex.Endoscopy.ImageCaptureService.Intrastructure
{
    public class PolicyService : ITcpPolicyRetriever
    {
        /// <summary>
        /// The domain list is split on whitespace with empty entries dropped, and each entry is
        /// XML-escaped so it stays inside its uri attribute; a null or blank setting yields an
        /// empty allow-from list.
        /// </summary>
        public System.IO.Stream GetSilverlightPolicy()
        {
            // Only the origins configured in PolicyAllowedDomains may open the socket.
            string domains = string.Concat((Settings.PolicyAllowedDomains ?? string.Empty)
                .Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries)
                .Select(domain => $@"
                <domain uri=""{System.Security.SecurityElement.Escape(domain)}""/>"));
            string policy = @"<?xml version=""1.0"" encoding=""utf-8""?>
<access-policy>
    <cross-domain-access>
        <policy>
            <allow-from http-request-headers=""*"">" + domains + @"
            </allow-from>
            <grant-to>
                <socket-resource port=""4509"" protocol=""tcp"" />
            </grant-to>
        </policy>
    </cross-domain-access>
</access-policy>";

            // Needs a current WCF web operation context, so it only works while a web request is
            // being handled.
            System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.ContentType = "application/xml";
            return new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(policy));
        }
    }
}

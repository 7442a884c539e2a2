/*
 * Carries one capture event over WCF: a command, a text message and optional image bytes, each
 * serialized as a data member.
 */
using System.Runtime.Serialization;

namespace Bravevex.Endoscopy.ImageCaptureService.Intrastructure
{
    using System.Runtime.Serialization;

    [DataContract]
    public class ImageCaptureEvent
    {
        [DataMember]
        public CommandType Command { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public byte[] ImageData { get; set; }
    }
}

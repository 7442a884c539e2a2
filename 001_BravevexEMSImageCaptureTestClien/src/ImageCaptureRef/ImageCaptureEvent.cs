namespace Bravevex.EMS.ImageCaptureTestClient.ImageCaptureRef {
    using System.Runtime.Serialization;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ImageCaptureEvent", Namespace="http://schemas.datacontract.org/2004/07/Bravevex.Endoscopy.ImageCaptureService.In" +
        "trastructure")]
    public partial class ImageCaptureEvent : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Bravevex.EMS.ImageCaptureTestClient.ImageCaptureRef.CommandType Command { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Message { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] ImageData { get; set; }
    }
}

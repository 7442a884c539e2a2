namespace Bravevex.EMS.ImageCaptureTestClient.ImageCaptureRef {
    using System.Runtime.Serialization;
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CaptureDeviceType", Namespace="http://schemas.datacontract.org/2004/07/Bravevex.Endoscopy.ImageCaptureService.In" +
        "trastructure")]
    public enum CaptureDeviceType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LoopBackTest = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ImagingSource = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NationalInstruments = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Sensoray = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        XI100DUSB = 4,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CommandType", Namespace="http://schemas.datacontract.org/2004/07/Bravevex.Endoscopy.ImageCaptureService.In" +
        "trastructure")]
    public enum CommandType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoVideoDeviceAvailable = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoTriggerDeviceAvailable = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ExceptionMessage = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DriversMissing = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ImageCaptureDeviceFoundMessage = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ScopeConnectedMessage = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SingleClick = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DoubleClick = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorRestartApplication = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PreviewStreamImage = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RecordingStopped = 10,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="EMSInstanceName", Namespace="http://schemas.datacontract.org/2004/07/Bravevex.Endoscopy.Web")]
    public enum EMSInstanceName : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Live = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UAT = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UAT2 = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Training = 4,
    }
}

namespace Bravevex.EMS.ImageCaptureTestClient.ImageCaptureRef {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ImageCaptureRef.IImageCaptureService", CallbackContract=typeof(Bravevex.EMS.ImageCaptureTestClient.ImageCaptureRef.IImageCaptureServiceCallback))]
    public interface IImageCaptureService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IImageCaptureService/Start", ReplyAction="http://tempuri.org/IImageCaptureService/StartResponse")]
        bool Start(Bravevex.EMS.ImageCaptureTestClient.ImageCaptureRef.CaptureDeviceType deviceType);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IImageCaptureService/Start", ReplyAction="http://tempuri.org/IImageCaptureService/StartResponse")]
        System.IAsyncResult BeginStart(Bravevex.EMS.ImageCaptureTestClient.ImageCaptureRef.CaptureDeviceType deviceType, System.AsyncCallback callback, object asyncState);
        
        bool EndStart(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IImageCaptureService/StartWithClientVersion", ReplyAction="http://tempuri.org/IImageCaptureService/StartWithClientVersionResponse")]
        bool StartWithClientVersion(Bravevex.EMS.ImageCaptureTestClient.ImageCaptureRef.CaptureDeviceType deviceType, int clientApiVersion);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IImageCaptureService/StartWithClientVersion", ReplyAction="http://tempuri.org/IImageCaptureService/StartWithClientVersionResponse")]
        System.IAsyncResult BeginStartWithClientVersion(Bravevex.EMS.ImageCaptureTestClient.ImageCaptureRef.CaptureDeviceType deviceType, int clientApiVersion, System.AsyncCallback callback, object asyncState);
        
        bool EndStartWithClientVersion(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IImageCaptureService/Stop", ReplyAction="http://tempuri.org/IImageCaptureService/StopResponse")]
        bool Stop();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IImageCaptureService/Stop", ReplyAction="http://tempuri.org/IImageCaptureService/StopResponse")]
        System.IAsyncResult BeginStop(System.AsyncCallback callback, object asyncState);
        
        bool EndStop(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IImageCaptureService/DoesDeviceSupportVideoCapture", ReplyAction="http://tempuri.org/IImageCaptureService/DoesDeviceSupportVideoCaptureResponse")]
        bool DoesDeviceSupportVideoCapture(Bravevex.EMS.ImageCaptureTestClient.ImageCaptureRef.CaptureDeviceType deviceType);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IImageCaptureService/DoesDeviceSupportVideoCapture", ReplyAction="http://tempuri.org/IImageCaptureService/DoesDeviceSupportVideoCaptureResponse")]
        System.IAsyncResult BeginDoesDeviceSupportVideoCapture(Bravevex.EMS.ImageCaptureTestClient.ImageCaptureRef.CaptureDeviceType deviceType, System.AsyncCallback callback, object asyncState);
        
        bool EndDoesDeviceSupportVideoCapture(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IImageCaptureService/StartVideoCapture", ReplyAction="http://tempuri.org/IImageCaptureService/StartVideoCaptureResponse")]
        string StartVideoCapture();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IImageCaptureService/StartVideoCapture", ReplyAction="http://tempuri.org/IImageCaptureService/StartVideoCaptureResponse")]
        System.IAsyncResult BeginStartVideoCapture(System.AsyncCallback callback, object asyncState);
        
        string EndStartVideoCapture(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IImageCaptureService/StopVideoCapture", ReplyAction="http://tempuri.org/IImageCaptureService/StopVideoCaptureResponse")]
        void StopVideoCapture();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IImageCaptureService/StopVideoCapture", ReplyAction="http://tempuri.org/IImageCaptureService/StopVideoCaptureResponse")]
        System.IAsyncResult BeginStopVideoCapture(System.AsyncCallback callback, object asyncState);
        
        void EndStopVideoCapture(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IImageCaptureService/Ping", ReplyAction="http://tempuri.org/IImageCaptureService/PingResponse")]
        System.DateTime Ping();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IImageCaptureService/Ping", ReplyAction="http://tempuri.org/IImageCaptureService/PingResponse")]
        System.IAsyncResult BeginPing(System.AsyncCallback callback, object asyncState);
        
        System.DateTime EndPing(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IImageCaptureService/ForceServiceRestart")]
        void ForceServiceRestart();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, AsyncPattern=true, Action="http://tempuri.org/IImageCaptureService/ForceServiceRestart")]
        System.IAsyncResult BeginForceServiceRestart(System.AsyncCallback callback, object asyncState);
        
        void EndForceServiceRestart(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IImageCaptureService/TriggerClick")]
        void TriggerClick();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, AsyncPattern=true, Action="http://tempuri.org/IImageCaptureService/TriggerClick")]
        System.IAsyncResult BeginTriggerClick(System.AsyncCallback callback, object asyncState);
        
        void EndTriggerClick(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IImageCaptureService/ApiVersion", ReplyAction="http://tempuri.org/IImageCaptureService/ApiVersionResponse")]
        int ApiVersion();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IImageCaptureService/ApiVersion", ReplyAction="http://tempuri.org/IImageCaptureService/ApiVersionResponse")]
        System.IAsyncResult BeginApiVersion(System.AsyncCallback callback, object asyncState);
        
        int EndApiVersion(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IImageCaptureService/GetLiveServiceInstanceId", ReplyAction="http://tempuri.org/IImageCaptureService/GetLiveServiceInstanceIdResponse")]
        int GetLiveServiceInstanceId();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IImageCaptureService/GetLiveServiceInstanceId", ReplyAction="http://tempuri.org/IImageCaptureService/GetLiveServiceInstanceIdResponse")]
        System.IAsyncResult BeginGetLiveServiceInstanceId(System.AsyncCallback callback, object asyncState);
        
        int EndGetLiveServiceInstanceId(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IImageCaptureService/SetLiveServiceInstanceIdAndToken")]
        void SetLiveServiceInstanceIdAndToken(int id, System.Guid token);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, AsyncPattern=true, Action="http://tempuri.org/IImageCaptureService/SetLiveServiceInstanceIdAndToken")]
        System.IAsyncResult BeginSetLiveServiceInstanceIdAndToken(int id, System.Guid token, System.AsyncCallback callback, object asyncState);
        
        void EndSetLiveServiceInstanceIdAndToken(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IImageCaptureService/SetWebEndpointBaseUrl")]
        void SetWebEndpointBaseUrl(Bravevex.EMS.ImageCaptureTestClient.ImageCaptureRef.EMSInstanceName instance, string url);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, AsyncPattern=true, Action="http://tempuri.org/IImageCaptureService/SetWebEndpointBaseUrl")]
        System.IAsyncResult BeginSetWebEndpointBaseUrl(Bravevex.EMS.ImageCaptureTestClient.ImageCaptureRef.EMSInstanceName instance, string url, System.AsyncCallback callback, object asyncState);
        
        void EndSetWebEndpointBaseUrl(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IImageCaptureService/ClientLastFrameCaptureToRenderDelay")]
        void ClientLastFrameCaptureToRenderDelay(System.TimeSpan frameDelay);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, AsyncPattern=true, Action="http://tempuri.org/IImageCaptureService/ClientLastFrameCaptureToRenderDelay")]
        System.IAsyncResult BeginClientLastFrameCaptureToRenderDelay(System.TimeSpan frameDelay, System.AsyncCallback callback, object asyncState);
        
        void EndClientLastFrameCaptureToRenderDelay(System.IAsyncResult result);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IImageCaptureServiceCallback {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IImageCaptureService/ImageServiceMessage")]
        void ImageServiceMessage(Bravevex.EMS.ImageCaptureTestClient.ImageCaptureRef.ImageCaptureEvent imageCaptureEvent);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, AsyncPattern=true, Action="http://tempuri.org/IImageCaptureService/ImageServiceMessage")]
        System.IAsyncResult BeginImageServiceMessage(Bravevex.EMS.ImageCaptureTestClient.ImageCaptureRef.ImageCaptureEvent imageCaptureEvent, System.AsyncCallback callback, object asyncState);
        
        void EndImageServiceMessage(System.IAsyncResult result);
    }
}

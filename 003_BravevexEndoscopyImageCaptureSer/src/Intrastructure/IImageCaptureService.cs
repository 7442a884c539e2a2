using System;
using System.ServiceModel;
using Bravevex.Endoscopy.Web;

namespace Bravevex.Endoscopy.ImageCaptureService.Intrastructure
{
    /// <summary>
    /// WCF contract served on net.tcp port 4509; clients built against it rely on its names and
    /// one-way flags.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IPushImageDataCallback))]
    public interface IImageCaptureService
    {
        [OperationContract]
        bool Start(CaptureDeviceType deviceType);

        [OperationContract]
        bool StartWithClientVersion(CaptureDeviceType deviceType, int clientApiVersion);

        /// <summary>
        /// The client's options come as a JSON string, so this contract does not change when
        /// options are added.
        /// </summary>
        [OperationContract]
        bool StartWithJsonOptions(string jsonOptions);

        [OperationContract]
        bool Stop();

        [OperationContract]
        bool DoesDeviceSupportVideoCapture(CaptureDeviceType deviceType);

        [OperationContract]
        string StartVideoCapture();

        [OperationContract]
        void StopVideoCapture();

        [OperationContract]
        DateTime Ping();

        /// <summary>
        /// One-way: the caller gets no result and sees no service-side error.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ForceServiceRestart();

        [OperationContract(IsOneWay = true)]
        void TriggerClick();

        [OperationContract]
        int ApiVersion();

        [OperationContract]
        int GetLiveServiceInstanceId();

        [OperationContract(IsOneWay = true)]
        void SetLiveServiceInstanceIdAndToken(int id, Guid token);

        /// <summary>
        /// The instance travels by member name, like the other enums in this contract.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SetWebEndpointBaseUrl(EMSInstanceName instance, string url);

        [OperationContract(IsOneWay = true)]
        void ClientLastFrameCaptureToRenderDelay(TimeSpan frameDelay);
    }

    /// <summary>
    /// The duplex callback through which every capture event reaches the client.
    /// </summary>
    public interface IPushImageDataCallback
    {
        /// <summary>
        /// One-way, so the service does not wait for the client to handle each frame.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ImageServiceMessage(ImageCaptureEvent imageCaptureEvent);
    }
}

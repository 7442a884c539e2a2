using System;

namespace Bravevex.Endoscopy.ImageCaptureService.Devices
{
    /// <summary>
    /// A capture device the Service starts, one at a time.
    /// </summary>
    public interface IImageCaptureDevice
    {
        event EventHandler<ImageCaptureEventRaisedArgs> OnEventRaised;

        int CaptureDeviceInstanceNumber { get; }

        string UsbDeviceName { get; }

        /// <summary>
        /// Called before Start. A null maxFramesPerSecond leaves the rate to the device;
        /// LoopbackTimeTestDevice then uses 25.
        /// </summary>
        void Initialise(int captureInstanceNumber, int clientApiVersion, int? maxFramesPerSecond);

        bool Start();

        void Stop();
    }

    /// <summary>
    /// Optional capabilities, implemented alongside IImageCaptureDevice.
    /// </summary>
    public interface IImageCaptureDeviceVideoRecording
    {
        bool IsRecording { get; }

        bool StartRecording(string uniqueIdentifier);

        string StopRecording();
    }

    public interface IImageCaptureDeviceMockTrigger
    {
        void TriggerClick();
    }
}

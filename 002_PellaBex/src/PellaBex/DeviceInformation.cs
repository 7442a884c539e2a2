using System;

namespace PellaBex
{
    /// <summary>
    /// Identity of the detected trigger device and of the video stream it goes with.
    /// </summary>
    public class DeviceInformation
    {
        public string VideoDeviceName;
        public string DirectShowVideoStreamName;
        public string FactorySerialNumber;
        public int DeviceSerial;
        public Version FirmwareVersion;
    }
}

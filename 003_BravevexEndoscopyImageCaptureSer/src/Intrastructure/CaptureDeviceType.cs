using System.Runtime.Serialization;

namespace Bravevex.Endoscopy.ImageCaptureService.Intrastructure
{
    /// <summary>
    /// WCF data contract; the numbers are part of the contract.
    /// </summary>
    [DataContract]
    public enum CaptureDeviceType
    {
        [EnumMember] LoopBackTest = 0,
        [EnumMember] ImagingSource = 1,
        [EnumMember] NationalInstruments = 2,
        [EnumMember] Sensoray = 3,
        [EnumMember] XI100DUSB = 4
    }
}

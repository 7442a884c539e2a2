using System.Runtime.Serialization;

namespace Bravevex.Endoscopy.ImageCaptureService.Intrastructure
{
    /// <summary>
    /// WCF data contract; the numbers are part of the contract.
    /// </summary>
    [DataContract]
    public enum CommandType
    {
        [EnumMember] NoVideoDeviceAvailable = 0,
        [EnumMember] NoTriggerDeviceAvailable = 1,
        [EnumMember] ExceptionMessage = 2,
        [EnumMember] DriversMissing = 3,
        [EnumMember] ImageCaptureDeviceFoundMessage = 4,
        [EnumMember] ScopeConnectedMessage = 5,
        /// <summary>
        /// The test client saves SingleClick, PreviewStreamImage and RecordingStopped data to
        /// files; for RecordingStopped the message gives the file name.
        /// </summary>
        [EnumMember] SingleClick = 6,
        [EnumMember] DoubleClick = 7,
        [EnumMember] ErrorRestartApplication = 8,
        [EnumMember] PreviewStreamImage = 9,
        [EnumMember] RecordingStopped = 10
    }
}

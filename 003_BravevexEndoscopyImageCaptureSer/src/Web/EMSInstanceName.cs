using System.Runtime.Serialization;

namespace Bravevex.Endoscopy.Web
{
    /// <summary>
    /// The web system instances a station can talk to; a WCF data contract.
    /// </summary>
    [DataContract]
    public enum EMSInstanceName
    {
        [EnumMember] Unknown = 0,
        [EnumMember] Live = 1,
        [EnumMember] UAT = 2,
        [EnumMember] UAT2 = 3,
        [EnumMember] Training = 4
    }
}

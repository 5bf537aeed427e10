/*
 * Defines the three input bypass states, Alarm, Acknowledge and Reset, which are exposed as data
 * contract enum members.
 */
namespace CalmeLio.Object.Digifort.Objects
{
    using System;
    using System.Runtime.Serialization;

    [DataContract(Namespace = "CalmeLio.Common.Digifort.Objects")]
    public enum DigifortInputBypassStatus
    {
        [EnumMember]
        Alarm,
        [EnumMember]
        Acknowledge,
        [EnumMember]
        Reset
    }
}

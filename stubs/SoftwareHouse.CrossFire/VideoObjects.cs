// Stand-in for the host access-control framework: the video camera and video server bases and
// their enumerations.
namespace SoftwareHouse.CrossFire.Common.VideoObjectDefinitions
{
    public enum VideoCameraType
    {
        Fixed = 0,
        PTZ = 1,
        AlarmCamera = 2
    }

    public enum VideoCameraAlarm
    {
        None = 0,
        Motion = 2,
        AlarmIn = 4
    }

    public enum VideoServerAlarm
    {
        ServerReconnected = 1,
        ServerDisconnected = 2
    }

    public enum VideoProtocolType
    {
        Digifort_Object
    }

    public enum ServerAlarmType
    {
        NONE
    }
}

namespace SoftwareHouse.CrossFire.Common.VideoObjects
{
    using System;
    using SoftwareHouse.CrossFire.Common.Core;
    using SoftwareHouse.CrossFire.Common.DataServiceLayer;
    using SoftwareHouse.CrossFire.Common.Shared;
    using SoftwareHouse.CrossFire.Common.VideoObjectDefinitions;

    [Serializable]
    public abstract class VideoCamera : DataServiceObject
    {
        public abstract string Name { get; set; }
        public abstract string Description { get; set; }
        public abstract bool Enabled { get; set; }
        public abstract bool FullScreen { get; set; }

        public virtual bool Videoloss
        {
            get { return Get("Videoloss", false); }
            set { this["Videoloss"] = value; }
        }

        public int ServerID
        {
            get { return Get("ServerID", 0); }
            set { this["ServerID"] = value; }
        }

        public int Number
        {
            get { return Get("Number", 0); }
            set { this["Number"] = value; }
        }

        public string IPAddress
        {
            get { return Get("IPAddress", string.Empty); }
            set { this["IPAddress"] = value; }
        }

        public VideoCameraType CameraType
        {
            get { return (VideoCameraType)Get("CameraType", (int)VideoCameraType.AlarmCamera); }
            set { this["CameraType"] = (int)value; }
        }
    }

    [Serializable]
    public abstract class VideoServer : DataServiceObject
    {
        public abstract string Name { get; set; }
        public abstract string Description { get; set; }
        public abstract bool Enabled { get; set; }
        public abstract string IPAddress { get; set; }
        public abstract int LivePort { get; set; }
        public abstract int RemotePort { get; set; }
        public abstract int AlarmPort { get; set; }
        public abstract string UserID { get; set; }
        public abstract int PollPeriod { get; set; }
        public abstract int CommFailDelay { get; set; }
        public abstract Utilities.AdjustFrameRateEnum AdjustFrameRate { get; set; }
        public abstract bool IsAdjustFrameRate { get; set; }
        public abstract int CodecType { get; set; }
        public abstract bool TimeSync { get; set; }
        public abstract int TimeSyncAt { get; set; }
        public abstract int AlarmRecordRate { get; set; }
        public abstract ServerAlarmType AlarmType { get; set; }
        public abstract bool Commloss { get; set; }
        public abstract bool CommRestore { get; set; }
        public abstract ObjectKey TimeZoneKey { get; set; }
        public abstract string Domain { get; set; }

        public VideoProtocolType VideoProtocolEnum
        {
            get { return (VideoProtocolType)Get("VideoProtocolEnum", 0); }
            set { this["VideoProtocolEnum"] = (int)value; }
        }

        /// <summary>Unset reads as int.MinValue.</summary>
        public int TimeZoneID
        {
            get { return Get("TimeZoneID", int.MinValue); }
            set { this["TimeZoneID"] = value; }
        }

        public string Password
        {
            get { return Get("Password", string.Empty); }
            set { this["Password"] = value; }
        }

        public string DecodedPassword
        {
            get { return Get("DecodedPassword", string.Empty); }
            set { this["DecodedPassword"] = value; }
        }
    }
}

// Stands in for the maker's GM_PersonalDevice library: the protobuf contracts of the logger's rows
// (positions, events, work-time rows) and of the app's own stored settings (profile, global
// configuration), plus the status snapshot the workflow screen shows. Only the members the app
// uses; the field numbers are this replacement's own.
using System;
using System.ComponentModel;
using ProtoBuf;

namespace GM_PersonalDevice
{
    /// <summary>One stored row: a GPS fix, optionally carrying an event (EventType names the contract in Event).</summary>
    [ProtoContract]
    public class PositionEvent
    {
        public enum eTroBusinessType
        {
            FAHRTENBUCH = 0,
            FREIZEIT = 1
        }

        [ProtoMember(1)] public double Lat { get; set; }
        [ProtoMember(2)] public double Lon { get; set; }
        [ProtoMember(3)] public string Provider { get; set; } = "";
        [ProtoMember(4)] public float? Bearing { get; set; }
        [ProtoMember(5)] public float? Speed { get; set; }
        [ProtoMember(6)] public double? Altitude { get; set; }
        [ProtoMember(7)] public float? Accuracy { get; set; }
        /// <summary>Time of the row, UTC (kept as UTC through serialization).</summary>
        [ProtoMember(8), CompatibilityLevel(CompatibilityLevel.Level240)] public DateTime udt { get; set; }
        [ProtoMember(9)] public bool PrivatePosition { get; set; }
        [ProtoMember(10)] public eTroBusinessType TroBusinessType { get; set; }
        [ProtoMember(11)] public string BluetoothDeviceName { get; set; } = "";
        [ProtoMember(12)] public string EventType { get; set; } = "";
        [ProtoMember(13)] public byte[] Event { get; set; }
    }

    /// <summary>Event "GM_PersonalDevice.Event.RouteDescription": the driver's description of the route.</summary>
    [ProtoContract]
    public class Event_RouteDescription
    {
        [ProtoMember(1)] public string Text { get; set; } = "";
    }

    /// <summary>A work-time (WTA) row: work switched on or off at udt (UTC).</summary>
    [ProtoContract]
    public class WtaEvent
    {
        [ProtoMember(1)] public bool IsOn { get; set; }
        [ProtoMember(2), CompatibilityLevel(CompatibilityLevel.Level240)] public DateTime udt { get; set; }
    }
}

namespace GM_PersonalDevice.App
{
    /// <summary>A device profile: account, server and logging thresholds.</summary>
    [ProtoContract]
    public class UserProfile
    {
        [ProtoMember(1)] public uint ProfileId { get; set; }
        [ProtoMember(2)] public string ProfileName { get; set; } = "";
        [ProtoMember(3)] public string Login { get; set; } = "";
        [ProtoMember(4)] public string Password { get; set; } = "";
        [ProtoMember(5)] public string YadroServerHttpString { get; set; } = "";
        [ProtoMember(6)] public long TroId { get; set; }
        [ProtoMember(7)] public long TroSecondId { get; set; }
        [ProtoMember(8)] public string FirmenIdentificator { get; set; } = "";
        [ProtoMember(9)] public int LogIntervalWithBearing { get; set; }
        [ProtoMember(10)] public int LogBearing { get; set; }
        [ProtoMember(11)] public int LogIntervalStraight { get; set; }
        [ProtoMember(12)] public int GpsAcquireEveryNSec { get; set; }
        [ProtoMember(13)] public bool LogEventsOnly { get; set; }
    }

    /// <summary>Device-wide settings; the GPS on/off sounds play unless switched off.</summary>
    [ProtoContract]
    public class GlobalConfiguration
    {
        [ProtoMember(1), DefaultValue(true)] public bool PlayGpsOnSound { get; set; } = true;
    }

    /// <summary>Status snapshot for the workflow screen (built in memory, never serialized).</summary>
    public class VisualStatistic
    {
        public DateTime LastInsertedEventDateTime { get; set; }
        public DateTime LastSentEventsDateTime { get; set; }
        public int TotalSentEvents { get; set; }
        public long TotalSentEventsKB { get; set; }
        public long TotalInsertedEvents { get; set; }
        public GM_PersonalDevice.PositionEvent CurrentLocation { get; set; }
        public string SendStatistic { get; set; } = "";
        public float MotionVolume { get; set; }
        public int OffByFix { get; set; }
        public DateTime LAST_SEND_TRY { get; set; }
        public string SEND_SRV_MSG { get; set; } = "";
        public string LocationProvider { get; set; } = "";
    }
}

// Stands in for the maker's GccObjects.Net library: the protobuf contracts the app exchanges with
// the GCC server (the HTTP capsule, customer registration, store purchases and geo areas). Only the
// members the app uses; the field numbers are this replacement's own.
using System.Collections.Generic;
using ProtoBuf;

namespace GccObjects.Net.CommonObjects.Technical
{
    /// <summary>Envelope of every GCC call: Type names the content (or the answer), Body holds it.</summary>
    [ProtoContract]
    public class HttpCapsule
    {
        [ProtoMember(1)] public string Type { get; set; } = "";
        [ProtoMember(2)] public byte[] Body { get; set; }
    }
}

namespace GccObjects.Net.CustomersCluster.GM_MobileCustomerCluster
{
    /// <summary>What a new or existing customer sends to register or sign in.</summary>
    [ProtoContract]
    public class App_BelraRioFb_UserRegistration
    {
        [ProtoMember(1)] public string Name { get; set; } = "";
        [ProtoMember(2)] public string Surname { get; set; } = "";
        [ProtoMember(3)] public string Email { get; set; } = "";
        [ProtoMember(4)] public string Password { get; set; } = "";
        [ProtoMember(5)] public string CompanyBindingID { get; set; } = "";
        [ProtoMember(6)] public string CarLicensePlate { get; set; } = "";
        [ProtoMember(7)] public string CarModel { get; set; } = "";
        [ProtoMember(8)] public int CarInitialOdometrValue { get; set; }
        [ProtoMember(9)] public string CustomerCountry { get; set; } = "";
        [ProtoMember(10)] public string CustomerLanguage { get; set; } = "";
        [ProtoMember(11)] public int CustomerTimezone { get; set; }
    }

    /// <summary>The server's answer to a successful registration or sign-in.</summary>
    [ProtoContract]
    public class App_BelraRioFb_UserRegistration_Response
    {
        [ProtoMember(1)] public string LicensePlate { get; set; } = "";
        [ProtoMember(2)] public long TroId { get; set; }
        [ProtoMember(3)] public long TroSecondId { get; set; }
        [ProtoMember(4)] public string Host { get; set; } = "";
        [ProtoMember(5)] public string FirmenIdentificator { get; set; } = "";
    }

    /// <summary>A store purchase as the app reports it to the server.</summary>
    [ProtoContract]
    public class Purchase
    {
        [ProtoMember(1)] public string Login { get; set; } = "";
        [ProtoMember(2)] public string DeveloperPayload { get; set; } = "";
        [ProtoMember(3)] public string OrderId { get; set; } = "";
        [ProtoMember(4)] public string PackageName { get; set; } = "";
        [ProtoMember(5)] public string ProductId { get; set; } = "";
        [ProtoMember(6)] public int PurchaseState { get; set; }
        [ProtoMember(7)] public long PurchaseTime { get; set; }
        [ProtoMember(8)] public string PurchaseToken { get; set; } = "";
    }
}

namespace GccObjects.Net.GeoAreasManagement
{
    public enum GccGeoAreaZoneType
    {
        Rectangle = 1
    }

    /// <summary>One zone of a geo area; a rectangle is given by its top-left and bottom-right corners (X = lon, Y = lat).</summary>
    [ProtoContract]
    public class GccGeoAreaZone
    {
        [ProtoMember(1)] public GccGeoAreaZoneType ZoneType { get; set; }
        [ProtoMember(2)] public double TopLeftX { get; set; }
        [ProtoMember(3)] public double TopLeftY { get; set; }
        [ProtoMember(4)] public double BottomRightX { get; set; }
        [ProtoMember(5)] public double BottomRightY { get; set; }
    }

    /// <summary>A named place the driver creates; RoutePointType says business, private or both.</summary>
    [ProtoContract]
    public class GccGeoArea
    {
        [ProtoMember(1)] public string Name { get; set; } = "";
        [ProtoMember(2)] public string Address { get; set; } = "";
        [ProtoMember(3)] public string Description { get; set; } = "";
        [ProtoMember(4)] public bool IsUsedInRouteEditorBindings { get; set; }
        [ProtoMember(5)] public bool IsCompanyLevelArea { get; set; }
        [ProtoMember(6)] public int RoutePointType { get; set; }
        [ProtoMember(7)] public List<GccGeoAreaZone> GeoAreaZones { get; set; } = new List<GccGeoAreaZone>();
    }
}

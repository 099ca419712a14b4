// Stand-in for Xamarin.Android's Android.Locations namespace (Mono.Android): location fixes, the
// location manager, the geocoder and Location.DistanceBetween on the WGS84 ellipsoid.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using StandIn.Device;

namespace Android.Locations
{
    public enum Accuracy
    {
        Fine = 1,
    }

    public enum Power
    {
        NoRequirement = 0,
    }

    public enum Availability
    {
    }

    public class Criteria : Java.Lang.Object
    {
        public virtual Accuracy Accuracy { get; set; }
        public virtual Power PowerRequirement { get; set; }
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    /// <summary>A fix from the device's GPS.</summary>
    public class Location : Java.Lang.Object
    {
        internal Location() { }

        public virtual double Latitude { get; internal set; }
        public virtual double Longitude { get; internal set; }
        public virtual bool HasAccuracy { get; internal set; }
        public virtual float Accuracy { get; internal set; }
        public virtual bool HasAltitude { get; internal set; }
        public virtual double Altitude { get; internal set; }
        public virtual bool HasBearing { get; internal set; }
        public virtual float Bearing { get; internal set; }
        public virtual bool HasSpeed { get; internal set; }
        public virtual float Speed { get; internal set; }
        /// <summary>UTC time of the fix in milliseconds since 1970.</summary>
        public virtual long Time { get; internal set; }

        /// <summary>Distance in metres (results[0]) and, when there is room, the initial and final bearing,
        /// by Vincenty's inverse formula on the WGS84 ellipsoid.</summary>
        public static void DistanceBetween(double startLatitude, double startLongitude, double endLatitude, double endLongitude, float[] results)
        {
            if (results == null || results.Length < 1)
                throw new ArgumentException("results is null or has length < 1");
            const double a = 6378137.0, f = 1 / 298.257223563, b = a * (1 - f);
            double rad = Math.PI / 180;
            double L = (endLongitude - startLongitude) * rad;
            double U1 = Math.Atan((1 - f) * Math.Tan(startLatitude * rad));
            double U2 = Math.Atan((1 - f) * Math.Tan(endLatitude * rad));
            double sinU1 = Math.Sin(U1), cosU1 = Math.Cos(U1), sinU2 = Math.Sin(U2), cosU2 = Math.Cos(U2);
            double lambda = L, sigma = 0, sinSigma = 0, cosSigma = 1, cos2Alpha = 0, cos2SigmaM = 0, sinLambda = 0, cosLambda = 1;
            for (int i = 0; i < 20; i++)
            {
                sinLambda = Math.Sin(lambda);
                cosLambda = Math.Cos(lambda);
                double t1 = cosU2 * sinLambda, t2 = cosU1 * sinU2 - sinU1 * cosU2 * cosLambda;
                sinSigma = Math.Sqrt(t1 * t1 + t2 * t2);
                if (sinSigma == 0)
                    break; // the same point
                cosSigma = sinU1 * sinU2 + cosU1 * cosU2 * cosLambda;
                sigma = Math.Atan2(sinSigma, cosSigma);
                double sinAlpha = cosU1 * cosU2 * sinLambda / sinSigma;
                cos2Alpha = 1 - sinAlpha * sinAlpha;
                cos2SigmaM = cos2Alpha == 0 ? 0 : cosSigma - 2 * sinU1 * sinU2 / cos2Alpha;
                double C = f / 16 * cos2Alpha * (4 + f * (4 - 3 * cos2Alpha));
                double previous = lambda;
                lambda = L + (1 - C) * f * sinAlpha * (sigma + C * sinSigma * (cos2SigmaM + C * cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)));
                if (Math.Abs(lambda - previous) < 1e-12)
                    break;
            }
            double u2 = cos2Alpha * (a * a - b * b) / (b * b);
            double A = 1 + u2 / 16384 * (4096 + u2 * (-768 + u2 * (320 - 175 * u2)));
            double B = u2 / 1024 * (256 + u2 * (-128 + u2 * (74 - 47 * u2)));
            double deltaSigma = B * sinSigma * (cos2SigmaM + B / 4 * (cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)
                - B / 6 * cos2SigmaM * (-3 + 4 * sinSigma * sinSigma) * (-3 + 4 * cos2SigmaM * cos2SigmaM)));
            results[0] = (float)(b * A * (sigma - deltaSigma));
            if (results.Length > 1)
                results[1] = (float)(Math.Atan2(cosU2 * sinLambda, cosU1 * sinU2 - sinU1 * cosU2 * cosLambda) / rad);
            if (results.Length > 2)
                results[2] = (float)(Math.Atan2(cosU1 * sinLambda, -sinU1 * cosU2 + cosU1 * sinU2 * cosLambda) / rad);
        }
    }

    /// <summary>The device has one provider, "gps"; fixes come from the device's gps command.</summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";

        internal LocationManager() { }

        /// <summary>
        /// Criteria and enabledOnly are ignored and the answer is always gps, while Android can
        /// choose another provider or give null.
        /// </summary>
        public virtual string GetBestProvider(Criteria criteria, bool enabledOnly) => GpsProvider;

        /// <summary>
        /// Provider, minimum time and minimum distance are ignored, so every device fix reaches the
        /// listener; Android uses them to limit updates.
        /// </summary>
        public virtual void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener, Looper looper)
            => AndroidDevice.Current.RequestLocationUpdates(listener, looper);

        public virtual void RemoveUpdates(ILocationListener listener) => AndroidDevice.Current.RemoveLocationUpdates(listener);
    }

    public class Address : Java.Lang.Object
    {
        internal Address() { }

        public virtual string Thoroughfare { get; internal set; }
        public virtual string SubThoroughfare { get; internal set; }
        public virtual string CountryCode { get; internal set; }
        public virtual string PostalCode { get; internal set; }
        public virtual string Locality { get; internal set; }
    }

    /// <summary>Answers with the address the device's address command set, if any.</summary>
    public sealed class Geocoder : Java.Lang.Object
    {
        public Geocoder(Context context, Java.Util.Locale locale) { }

        public IList<Address> GetFromLocation(double latitude, double longitude, int maxResults)
        {
            // Coordinates are ignored: the one preset address, copied, answers for any point.
            // Android looks the point up and can return up to maxResults addresses.
            var list = new List<Address>();
            Address a = AndroidDevice.Current.GeocoderAnswer;
            if (a != null && maxResults > 0)
                list.Add(new Address { Thoroughfare = a.Thoroughfare, SubThoroughfare = a.SubThoroughfare, CountryCode = a.CountryCode, PostalCode = a.PostalCode, Locality = a.Locality });
            return list;
        }
    }
}

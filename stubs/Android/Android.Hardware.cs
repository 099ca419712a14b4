// Stand-in for Xamarin.Android's Android.Hardware namespace (Mono.Android): the accelerometer.
using System.Collections.Generic;
using StandIn.Device;

namespace Android.Hardware
{
    public enum SensorType
    {
        Accelerometer = 1,
    }

    public enum SensorDelay
    {
        Normal = 3,
    }

    public enum SensorStatus
    {
    }

    public sealed class Sensor : Java.Lang.Object
    {
        internal static readonly Sensor Accelerometer = new Sensor();

        Sensor() { }

        public SensorType Type => SensorType.Accelerometer;
    }

    public class SensorEvent : Java.Lang.Object
    {
        internal SensorEvent(Sensor sensor, float[] values)
        {
            Sensor = sensor;
            Values = values;
        }

        public Sensor Sensor { get; }
        public IList<float> Values { get; }
    }

    public interface ISensorEventListener
    {
        void OnAccuracyChanged(Sensor sensor, SensorStatus accuracy);
        void OnSensorChanged(SensorEvent e);
    }

    /// <summary>Registered listeners get the device's accelerometer samples (move/rest) on the main thread.</summary>
    public class SensorManager : Java.Lang.Object
    {
        internal SensorManager() { }

        /// <summary>
        /// Any type gives the accelerometer in this stub, where Android gives null for a sensor the
        /// device lacks; RegisterListener also ignores the delay.
        /// </summary>
        public virtual Sensor GetDefaultSensor(SensorType type) => Sensor.Accelerometer;

        public virtual bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay rateUs)
            => sensor != null && AndroidDevice.Current.RegisterSensorListener(listener);

        public virtual void UnregisterListener(ISensorEventListener listener) => AndroidDevice.Current.UnregisterSensorListener(listener);
    }
}

/*
 * Connects system broadcasts to the app. Power connect and disconnect go to the application
 * object, and a repeating 30-second alarm wakes the device and asks the collector service for a
 * motion check. Boot completion starts the collector service. The alarm receiver keeps the
 * service, the power manager and the wake lock in static fields because Android may build a new
 * receiver instance for each broadcast. SetAlarm must run first, from the service, so that Service
 * is set.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Content.PM;
using Android.Locations;

using System.Net.Http;




namespace GpsFenriRia {
    [BroadcastReceiver]
    [IntentFilter(new[] { Intent.ActionPowerConnected, Intent.ActionPowerDisconnected }, Priority = -1000)]
    public class BatteryState : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // Only the action string is passed on, power connected or disconnected; no extras are
            // read.
            _M.Main.BatteryAction(intent.Action);
        }
    }

    [BroadcastReceiver]
    public class GpsAlarmService : BroadcastReceiver
    {
        public static GpsCollectorService Service;
        public static Android.OS.PowerManager pm;
        public static PowerManager.WakeLock wl;

             public override void  OnReceive(Context context, Intent intent)
        {
            try
            {
                // The power manager and wake lock are created once per process, on the first
                // alarm, and reused after that.
                if(pm == null) 
                {
                    pm = (Android.OS.PowerManager)context.GetSystemService(Context.PowerService);
                    wl = pm.NewWakeLock(WakeLockFlags.Partial, "");
                }
                // The partial wake lock keeps the CPU running after OnReceive returns so the
                // motion check can finish; it is never released here. Without a service in this
                // process (e.g. after a restart) there is nothing to check and no lock is taken.
                if (Service == null)
                    return;
                wl.Acquire();
                Service.RaiseMotionCheckAlarm();
            }
            catch
            {
            }
        }

        public void SetAlarm(Context context)
        {
            try
            {
                // The context must be the collector service that later alarms call back. Any other
                // context throws here, the catch swallows it, and no alarm is set.
                Service = (GpsCollectorService)context;
                AlarmManager am = (AlarmManager)context.GetSystemService(Context.AlarmService);
                Intent i = new Intent(context, typeof(GpsAlarmService));
                // Request code 0, this intent and flags 0 match CancelAlarm, so that Cancel finds
                // this same pending intent.
                PendingIntent pi = PendingIntent.GetBroadcast(context, 0, i, 0);
                // Repeats every 1000 × 30 × 1 ms = 30 s, and the elapsed-realtime wakeup type
                // wakes the device for each alarm.
                am.SetRepeating(
					AlarmType.ElapsedRealtimeWakeup,
					
					DateTime.UtcNow.Millisecond,
               		(1000L * 30L * 1L),
                    pi);
            }
            catch
            {
            }
        }

        public void CancelAlarm(Context context)
        {
            try
            {
                Intent intent = new Intent(context, typeof(GpsAlarmService));
                // Built with the same receiver class, request code and flags as in SetAlarm, so it
                // matches the registered alarm. Service stays set.
                PendingIntent sender = PendingIntent.GetBroadcast(context, 0, intent, 0);
                AlarmManager alarmManager = (AlarmManager)context.GetSystemService(Context.AlarmService);
                alarmManager.Cancel(sender);
            }
            catch
            {
            }
        }

    }

#region Boot

    [BroadcastReceiver(Enabled = true)]
    [IntentFilter(new[] { Intent.ActionBootCompleted }, Priority = -1000)]
    public class BootReceive : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
           // Starts the collector service after boot, so it runs without the app being opened.
           Intent intentGpsCollectorService = new Intent(context, typeof(GpsCollectorService));
                context.StartService(intentGpsCollectorService);
        }
   }

    #endregion
}

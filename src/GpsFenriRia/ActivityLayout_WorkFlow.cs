/*
 * Mirrors the live state of the GPS collector service and lets the user change its log mode,
 * private-route flag and work-time switch. Activate inflates the layout, caches the text views and
 * wires the buttons. It sets the WTA switch from the service before attaching its handler, draws
 * once, then starts a one-second timer. DeActivate stops and disposes that timer. The mode and
 * private-route buttons change service state, refresh the ongoing notification and redraw at once.
 * Each switch change is committed to the service's database before the service's latest event is
 * replaced.
 */
using System;
using Android.App;
using Android.Views;
using Android.Widget;
using DBreeze.Transactions;
using GM_PersonalDevice;
using GM_PersonalDevice.App;
using RensaRel.Serialization;

namespace GpsFenriRia
{
    /// <summary>
    /// Applicaton workflow: GPS and upload status, log mode, private route, work-time (WTA) switch
    /// and the ways to the geo-area, route description and settings screens. The status is
    /// refreshed every second while the screen is active.
    /// </summary>
    public class ActivityLayout_WorkFlow : ActivityLayout
    {
        /// <summary>
        /// Looked up once in Activate, so ShowStatus, which runs every second, never searches the
        /// view tree; they belong to the layout set there.
        /// </summary>
        private TextView tvGPSfix, tvGPSlat, tvGPSlon, tvGPSspeed, tvGPSfixTime;
        private TextView tvNetworkInfoValue, tvNetworkInfoDateTime, tvNetworkSendStatistic;
        private TextView tvLogMode, tvPrivateRouteIsOn;
        private ToggleButton togbWta;
        /// <summary>
        /// Created in Activate and nulled in DeActivate. A System.Timers.Timer raises Elapsed on a
        /// thread-pool thread, not on the UI thread.
        /// </summary>
        private System.Timers.Timer tmrRefresh;

        public override void Activate()
        {
            base.Activate();
            _M.Main.Activity.SetContentView(Resource.Layout.Layout_WorkFlow);

            tvGPSfix = _M.Main.Activity.FindViewById<TextView>(Resource.Id.tvGPSfix);
            tvGPSlat = _M.Main.Activity.FindViewById<TextView>(Resource.Id.tvGPSlat);
            tvGPSlon = _M.Main.Activity.FindViewById<TextView>(Resource.Id.tvGPSlon);
            tvGPSspeed = _M.Main.Activity.FindViewById<TextView>(Resource.Id.tvGPSspeed);
            tvGPSfixTime = _M.Main.Activity.FindViewById<TextView>(Resource.Id.tvGPSfixTime);
            tvNetworkInfoValue = _M.Main.Activity.FindViewById<TextView>(Resource.Id.tvNetworkInfoValue);
            tvNetworkInfoDateTime = _M.Main.Activity.FindViewById<TextView>(Resource.Id.tvNetworkInfoDateTime);
            tvNetworkSendStatistic = _M.Main.Activity.FindViewById<TextView>(Resource.Id.tvNetworkSendStatistic);
            tvLogMode = _M.Main.Activity.FindViewById<TextView>(Resource.Id.tvLogMode);
            tvPrivateRouteIsOn = _M.Main.Activity.FindViewById<TextView>(Resource.Id.tvPrivateRouteIsOn);

            _M.Main.Activity.FindViewById<TextView>(Resource.Id.btLogMode).Click += btLogMode_Click;
            _M.Main.Activity.FindViewById<TextView>(Resource.Id.btPrivateRoute).Click += btPrivateRoute_Click;
            _M.Main.Activity.FindViewById<TextView>(Resource.Id.btCreateGeoArea).Click += btCreateGeoArea_Click;
            _M.Main.Activity.FindViewById<TextView>(Resource.Id.btSetRouteDescription).Click += btSetRouteDescription_Click;
            _M.Main.Activity.FindViewById<TextView>(Resource.Id.btSettings).Click += btSettings_Click;

            // The WTA switch shows only when work-time acquisition is enabled in the settings. Its
            // state is set before the handler is attached, so no WTA row is written here.
            togbWta = _M.Main.Activity.FindViewById<ToggleButton>(Resource.Id.togbWta);
            togbWta.Visibility = _M.Main.SERVICE.UseWTA ? ViewStates.Visible : ViewStates.Gone;
            togbWta.Checked = _M.Main.SERVICE.LatestWtaEvent.IsOn;
            togbWta.CheckedChange += togbWta_CheckedChange;

            // Draws at once so the fields are filled before the timer's first tick a second later.
            ShowStatus();

            // 1000 ms interval; AutoReset is true by default, so Elapsed repeats until DeActivate
            // stops it.
            tmrRefresh = new System.Timers.Timer(1000);
            // Views may only be changed on the UI thread, so each tick posts ShowStatus there
            // instead of calling it directly.
            tmrRefresh.Elapsed += (s, e) => _M.Main.Activity.RunOnUiThread(ShowStatus);
            tmrRefresh.Start();
        }

        public override void DeActivate()
        {
            base.DeActivate();
            // The null check makes a second DeActivate, or one without Activate, do nothing.
            if (tmrRefresh != null)
            {
                tmrRefresh.Stop();
                tmrRefresh.Dispose();
                tmrRefresh = null;
            }
        }

        /// <summary>
        /// Reads one statistics snapshot from the service and writes every field from it. Any
        /// exception ends the refresh silently and leaves the remaining fields with their previous
        /// text. The next tick tries again.
        /// </summary>
        private void ShowStatus()
        {
            try
            {
                VisualStatistic vs = _M.Main.SERVICE.GetVisualStatistic;

                // Without a fix only the fix label changes; coordinates, speed and fix time keep
                // the values of the last fix shown.
                if (vs.CurrentLocation != null)
                {
                    tvGPSfix.Text = _M.Main.GetRString(Resource.String.APP_MAINSCREEN_GPS_fixed);
                    // Six decimals in the current culture, e.g. 48.1234567 shows as 48.123457.
                    // Speed is converted at 1.852 km per knot and rounded to whole numbers, so 10
                    // knots shows as 19 km/h; a null speed leaves the field empty.
                    tvGPSlat.Text = vs.CurrentLocation.Lat.ToString("0.000000");
                    tvGPSlon.Text = vs.CurrentLocation.Lon.ToString("0.000000");
                    // Stored speed is in knots.
                    tvGPSspeed.Text = vs.CurrentLocation.Speed == null ? "" : ((float)vs.CurrentLocation.Speed * 1.852f).ToString("0") + " km/h";
                    // udt is read as UTC and shown in device local time; ToLocalTime also treats a
                    // DateTime of unspecified kind as UTC.
                    tvGPSfixTime.Text = vs.CurrentLocation.udt.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss");
                }
                else
                {
                    tvGPSfix.Text = _M.Main.GetRString(Resource.String.APP_MAINSCREEN_GPS_searching);
                }

                tvNetworkInfoValue.Text = vs.SEND_SRV_MSG;
                // Shown as stored, in the same day.month.year 24-hour format.
                tvNetworkInfoDateTime.Text = vs.LAST_SEND_TRY.ToString("dd.MM.yyyy HH:mm:ss");
                tvNetworkSendStatistic.Text = vs.SendStatistic;

                // LogBook picks the FAHRTENBUCH string; every other mode picks the FREE string.
                tvLogMode.Text = _M.Main.GetRString(_M.Main.SERVICE.GetLogMode() == GpsCollectorService.eLogMode.LogBook ?
                    Resource.String.APP_MAINSCREEN_ACTIVE_LOG_FAHRTENBUCH : Resource.String.APP_MAINSCREEN_ACTIVE_LOG_FREE);
                tvPrivateRouteIsOn.Text = _M.Main.GetRString(_M.Main.SERVICE.PrivateRouteIsOn ?
                    Resource.String.APP_MAINSCREEN_ROUTE_PRIVATE_ON : Resource.String.APP_MAINSCREEN_ROUTE_PRIVATE_OFF);
            }
            catch (Exception) { }
        }

        private void btLogMode_Click(object sender, EventArgs e)
        {
            // The notification is refreshed after the toggle so it shows the new mode. ShowStatus
            // redraws without waiting for the next tick.
            _M.Main.SERVICE.ToggleLogMode();
            _M.Main.SERVICE.SetOnGoingNotification();
            ShowStatus();
        }

        private void btPrivateRoute_Click(object sender, EventArgs e)
        {
            // Same order as the log-mode button: change the flag, refresh the notification,
            // redraw.
            _M.Main.SERVICE.PrivateRouteIsOn = !_M.Main.SERVICE.PrivateRouteIsOn;
            _M.Main.SERVICE.SetOnGoingNotification();
            ShowStatus();
        }

        /// <summary>
        /// Each change of the switch is stored as a WTA row in table "wta"+ProfileId keyed by its
        /// time; the service uploads these rows after the positions.
        /// </summary>
        private void togbWta_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            try
            {
                // Without a profile there is no table name, so nothing is stored and
                // LatestWtaEvent stays as it was, while the switch keeps its new position.
                if (_M.Main.SERVICE.UserProfile == null)
                    return;

                // The time taken here is both the row key and part of the serialized value.
                WtaEvent wta = new WtaEvent() { IsOn = e.IsChecked, udt = DateTime.UtcNow };
                // The using block disposes the transaction; the insert is kept only because Commit
                // runs before that.
                using (Transaction tran = _M.Main.SERVICE.DBengine.GetTransaction())
                {
                    tran.Insert<DateTime, byte[]>("wta" + _M.Main.SERVICE.UserProfile.ProfileId, wta.udt, ProtobufSerializer.SerializeProtobuf(wta));
                    tran.Commit();
                }
                // Updated only after the commit succeeds; if storing throws, the service keeps its
                // previous event and the exception is swallowed.
                _M.Main.SERVICE.LatestWtaEvent = wta;
            }
            catch (Exception) { }
        }

        private void btCreateGeoArea_Click(object sender, EventArgs e)
        {
            _M.Main.ActivateLayout(typeof(ActivityLayout_CreateGeoArea));
        }

        private void btSetRouteDescription_Click(object sender, EventArgs e)
        {
            _M.Main.ActivateLayout(typeof(ActivityLayout_CreateRouteDescription));
        }

        private void btSettings_Click(object sender, EventArgs e)
        {
            _M.Main.ActivateLayout(typeof(ActivityLayout_Settings_WorkFlow));
        }

        /// <summary>
        /// Asks whether to exit (the service stops) or to keep logging in the background.
        /// </summary>
        public override bool OnBackKeyPressed()
        {
            // The dialog only collects the choice. Yes exits the app; the other button finishes
            // the activity, leaving the service to log in the background.
            new AlertDialog.Builder(_M.Main.Activity)
                .SetMessage(_M.Main.GetRString(Resource.String.APP_GLOBAL_DO_UWANTEXIT))
                .SetPositiveButton(_M.Main.GetRString(Resource.String.APP_GLOBAL_DO_YES), delegate { _M.Main.Activity.Exit(); })
                .SetNegativeButton(_M.Main.GetRString(Resource.String.APP_GLOBAL_DO_WORKINBACKGROUND), delegate { _M.Main.Activity.MeFinish(); })
                .Show();
            // True marks the back key as handled while the dialog waits for a choice.
            return true;
        }
    }
}

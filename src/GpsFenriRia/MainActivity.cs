/*
 * Hosts the app's screens and ties them to the bound GpsCollectorService. OnCreate checks runtime
 * permissions and stores the activity and a German-locale Geocoder on _M.Main, which
 * MyApplication.OnCreate sets to the application object. Every OnResume binds the service. The
 * bind callback starts the service if needed, publishes it as _M.Main.SERVICE, and either builds
 * the splash layout on the first bind or reactivates the current layout. OnPause unbinds and
 * deactivates that layout. A permission grant enables and runs service initialisation, and Exit
 * stops the service, shows the home screen and kills the process.
 */
using Android.App;
using Android.Widget;
using Android.OS;
using System;
using System.Collections.Generic;
using Java.Util;
using Android.Views;
using Android.Views.InputMethods;
using System.Linq;
using Android.Locations;
using DBreeze;
using Android.Runtime;
using Android.Content.PM;
using WSN;
using Android.Content;
using Android.Net;
using Android.Media;
using Android.Util;
using WSN.Xamarin.Common;
using RensaRel.Android.Services;
using RensaRel;
using MyApplication = GpsFenriRia.MyApplication;

using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Android.Content.Res;

namespace GpsFenriRia
{
    [global::Android.App.ActivityAttribute(Label = "Gps-BelraRio™ Logger", MainLauncher = true, Icon = "@drawable/BMW_GPS_128_2")]
    public class MainActivity : global::Android.App.Activity
	{

        /// <summary>
        /// Set in OnCreate and cleared on the next OnResume. Both OnResume branches bind the
        /// service, so this flag only tells whether a resume directly follows a create.
        /// </summary>
        bool OnCreateFired = false;
		//--------- Check app permissions ---------
		private readonly string[] PermissionsLocation =
                {
                Android.Manifest.Permission.AccessFineLocation,
                Android.Manifest.Permission.Internet,
                Android.Manifest.Permission.AccessNetworkState,
                Android.Manifest.Permission.ReceiveBootCompleted,
                Android.Manifest.Permission.WakeLock,
                Android.Manifest.Permission.AccessWifiState,
                Android.Manifest.Permission.ReceiveBootCompleted
                };

        const int RequestLocationId = 0;


        //--------- Check app permissions END ---------

        protected override void OnCreate(Bundle bundle)
		{
            //--------- Check app permissions ---------
            base.OnCreate(bundle);
            // Runs before the service is bound. When nothing is missing, InitIsAllowed is set
            // right away; otherwise the system dialog answers later in OnRequestPermissionsResult.
            CheckAppPermissions();
            //--------- Check app permissions ---------

            OnCreateFired = true;
			// Android accepts window features only before content is added to the window, so this
			// comes early in OnCreate.
			RequestWindowFeature(Android.Views.WindowFeatures.NoTitle);

			//-----------------------------------------
			_M.Main.Activity = this;

			//-----------------------------------------
			_M.Main.Geocoder = new Geocoder(this, Locale.German);
			//-----------------------------------------
			Android.Util.Log.Debug("GcmFB", "MainActivity OnCreate");
			// AdjustResize shrinks the window when the soft keyboard opens, so layouts are resized
			// instead of covered.
			Window.SetSoftInputMode(Android.Views.SoftInput.AdjustResize);
        }

		/// <summary>
		/// Ends in one of two states: InitIsAllowed is set to true now, or a permission request is
		/// pending and the flag stays unchanged.
		/// </summary>
		void CheckAppPermissions()
		{

			// Below API 23 permissions are granted at install time, so there is nothing to request
			// at runtime.
			if ((int)Build.VERSION.SdkInt < 23)
			{
                GpsCollectorService.InitIsAllowed = true;
				return;
			}

			// check preemptively because we KNOW this function will return false initially
			// but we don't want to call the request function constantly
			List<string> PermissionsNeeded = new List<string>(); // possibly hack for Android 6.0

			// checks
			foreach (string perm in PermissionsLocation)
			{
				// Only permissions that are not yet granted are collected, so the dialog asks only
				// for those.
				if (PackageManager.CheckPermission(perm, this.PackageName) != Permission.Granted)
				{
					PermissionsNeeded.Add(perm);
				}
			}
	
			// Any missing permission leaves InitIsAllowed untouched here. It becomes true in
			// OnRequestPermissionsResult only when no result is Denied.
			if (PermissionsNeeded.Count > 0)
			{
				// Need to make the request
				RequestPermissions(PermissionsNeeded.ToArray(), RequestLocationId);
				return;
			}

            GpsCollectorService.InitIsAllowed = true;
        }

        /// <summary>
        /// Initialisation is allowed only when every requested permission was granted. If the
        /// service is not bound yet, Init fails and only a toast is shown.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults)
        {
            //--------- Check app permissions ---------
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // One denial is enough to skip initialisation. An empty result array contains no
            // Denied entry, so it goes on to Init.
            if (grantResults.Contains(Permission.Denied))
                return;
            try
            {
                // #permissions granted - start Init()
                GpsCollectorService.InitIsAllowed = true;
                _M.Main.SERVICE.Init();
            }
            catch (Exception e)
            {
                _M.Main.ToastLong("OnRequestPermissionsResult, Serice is not instantiated");
            }
            //--------- Check app permissions END ---------

        }


		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			try
			{
				// The billing plugin must see every activity result so a pending purchase can
				// finish. VOICE_RECOGNITION_REQUEST_CODE is additionally passed to the current layout.
				InAppBillingImplementation.HandleActivityResult(requestCode, resultCode, data);
				if (requestCode == ActivityLayout_CreateRouteDescription.VOICE_RECOGNITION_REQUEST_CODE)
				{
					_M.Main.CurrentGui.OnExternalActivityResult(resultCode,data);
				}
			}
			catch(Exception e)
			{
			}
		}
        /// <summary>
        /// Does not finish the activity. It launches the home screen with ClearTop, which moves the
        /// app to the background; Exit calls it before killing the process.
        /// </summary>
        public void MeFinish()
        {
            Intent intent = new Intent(Intent.ActionMain);
            intent.AddCategory(Intent.CategoryHome);
            intent.SetFlags(ActivityFlags.ClearTop);
            StartActivity(intent);

        }

        /// <summary>
        /// Returning true consumes Back, so the default handler does not close the activity. When
        /// no layout is current, BackKeyPressed returns true and Back is swallowed.
        /// </summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                return _M.Main.BackKeyPressed();
            }
            return base.OnKeyDown(keyCode, e);
        }

 


        void Visualizer()
		{
		}

		void VisualizeServiceInfo()
		{
		}

		void VisualizeCurrentProfile()
		{

		}


        //============ BIND TO SERVICE ==============

        void BindToService()
        {
			try
			{
				// The connector is created once and reused. Each later bind reports to the same
				// OnServiceIsBound callback, and a connector already marked bound is not bound
				// twice.
				if (_M.Main.con == null || !_M.Main.con.isBound)
				{
					if (_M.Main.con == null)
						_M.Main.con = new ServiceConnector<ServiceBinder<GpsCollectorService>>(OnServiceIsBound);
					// AutoCreate creates the service for as long as the binding lasts if it is not
					// already running.
					BindService(new Intent(this, typeof(GpsCollectorService)), _M.Main.con, global::Android.Content.Bind.AutoCreate);
				}
			}
			catch(Exception e)
			{
			}
		}

		/// <summary>
		/// Callback given to the connector in BindToService. StartService keeps the service alive
		/// after OnPause unbinds, because a service that was only created by binding is destroyed
		/// when its last client unbinds.
		/// </summary>
		void OnServiceIsBound()
		{
			if (!_M.Main.con.RemoteService.Service.IsStarted)
			{
				Intent intent = new Intent(this, typeof(GpsCollectorService));
				StartService(intent);
			}
			_M.Main.SERVICE = _M.Main.con.RemoteService.Service;

			// guiSplash lives on the process-wide application object, so it is null only on the
			// first bind in a process. Later binds reactivate the layout that OnPause deactivated.
			if (_M.Main.guiSplash == null)
			{
				_M.Main.guiSplash = new ActivityLayout_SplashScreen();
				_M.Main.guiSplash.Activate();
				_M.Main.guiSplash.ServiceIsBound();
				_M.Main.SendPaymentsToGccServer();

			}
			else
				_M.Main.ActivateCurrentGui();
		}

        /// <summary>
        /// isBound is cleared on both the normal path and the failure path, so the next
        /// BindToService always binds again.
        /// </summary>
        void UnBindFromService()
        {
			try
			{
				if (_M.Main.con != null)
				{
					if (_M.Main.con.isBound)
					{
						UnbindService(_M.Main.con);
						_M.Main.con.isBound = false;
					}
				}
			}
			catch(Exception e)
			{
				if (_M.Main.con != null)
				{
					_M.Main.con.isBound = false;
				}
			}
		}


		//============ end BIND TO SERVICE ==============



		protected override void OnResume()
		{
			base.OnResume();

			// Every resume binds the service again (pause unbinds it), and the layout is activated
			// from the bind callback.
			if (OnCreateFired)
			{
				OnCreateFired = false;
				BindToService();

			}
			else
			{
				BindToService();
			}
			OnCreateFired = false;

            Android.Util.Log.Debug("MainActivity.OnResume", "************* OnResume");

		}

		protected override void OnPause()
		{
			base.OnPause();
			UnBindFromService();
			// Deactivation follows unbinding. The layout comes back through OnServiceIsBound after
			// the next resume binds again.
			_M.Main.ForceDeActivateCurrentGui();

			Android.Util.Log.Debug("MainActivity.OnPause", "************* OnPause");
        }


		public void CloseKeyboard()
		{
			// Without a focused view there is no window token to hide the keyboard from.
			if (CurrentFocus == null)
			{
				return;
			}
			InputMethodManager inputManager = ((InputMethodManager)GetSystemService(Context.InputMethodService));
			// NotAlways hides the keyboard only if the user did not open it explicitly.
			inputManager.HideSoftInputFromWindow(CurrentFocus.WindowToken, HideSoftInputFlags.NotAlways);

		}

		/// <summary>
		/// Each step has its own try, so a failure in one does not skip the others. Killing the
		/// process comes last because nothing after it runs.
		/// </summary>
		public void Exit()
		{
			try
			{
				if (_M.Main.SERVICE != null && _M.Main.SERVICE.IsStarted)
				{
					_M.Main.SERVICE.UnsubscribeGpsAlarm();
					StopService(new Intent(this, typeof(GpsCollectorService)));
				}

			}
			catch(Exception e)
			{
			}
			try
			{
				MeFinish();
			}
			catch { }
			try
			{
				Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
			}
			catch { }

		}
	}
}

/*
 * Process-wide application object. OnCreate stores it in _M.Main, through which the activity,
 * layouts and billing code share the current activity, the bound service, its connector, and the
 * splash and current layouts. Layout switching reuses one cached instance per layout type. The
 * billing helpers connect to the in-app billing plugin for subscription purchases, product info
 * and the latest purchase. A completed purchase is serialized with protobuf, stored in the DBreeze
 * table "purchases" under the next key, and SendPaymentsToGccServer then posts each stored row and
 * deletes the rows the server accepts. The activity also calls it after every first bind, so rows
 * left over are retried. Smaller helpers cover toasts, resource strings, email checks, charger
 * state and HTML to text.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.OS;
using System.Collections.Generic;
using System.Linq;
using Android.Widget;
using Android.Locations;
using Android.Text;
using GccObjects.Net.CustomersCluster.GM_MobileCustomerCluster;
using DBreeze;
using DBreeze.Transactions;
using WSN.Xamarin.Common;
using Android.Content.PM;
using RensaRel.Serialization;
using Plugin.InAppBilling;
using System.Threading.Tasks;
using Plugin.InAppBilling.Abstractions;

namespace GpsFenriRia
{
    [Application]
	public class MyApplication : Application
	{
		/// <summary>
		/// Stays null until the first service bind. MainActivity uses null to decide whether to
		/// create the splash layout.
		/// </summary>
		public ActivityLayout_SplashScreen guiSplash = null;


		/// <summary>
		/// Set by MainActivity.OnCreate. Toasts and the charger query need it, and their failures
		/// are swallowed when it is missing.
		/// </summary>
		public MainActivity Activity = null;

		/// <summary>
		/// The layout that gets Activate and DeActivate calls, Back key presses and voice
		/// recognition results.
		/// </summary>
		public ActivityLayout CurrentGui = null;

		public Geocoder Geocoder = null;

// global application gets instantiated only once, when first process is created
		public RensaRel.Android.Services.ServiceConnector<RensaRel.Android.Services.ServiceBinder<GpsCollectorService>> con;
		/// <summary>
		/// Assigned in MainActivity.OnServiceIsBound. GetRString, purchase storage and payment
		/// sending all go through it.
		/// </summary>
		public GpsCollectorService	SERVICE = null;

		public App_BelraRioFb_UserRegistration UserRegistration = new App_BelraRioFb_UserRegistration();


		/// <summary>
		/// Keyed by type name, so each layout type is created once and keeps its state between
		/// switches.
		/// </summary>
		private Dictionary<string, ActivityLayout> ActivityLayouts = new Dictionary<string, ActivityLayout>();

		/// <summary>
		/// Guards the lazy creation of httpClient, so concurrent sends share one client.
		/// </summary>
		private object lock_httpClient = new object();
		private YadroHttpClient httpClient;

		public MyApplication(IntPtr handle, Android.Runtime.JniHandleOwnership transfer): base(handle, transfer) 
		{
			
		}

        public override void OnCreate()
        {
            base.OnCreate();
            // Initialising with the application lets the plugin follow activity lifecycle events
            // and report the current activity.
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this);
			_M.Main = this;
        }
		//===================================================================

		private void CheckAppPermissions()
		{
			if ((int)Build.VERSION.SdkInt < 23)
			{
				return;
			}

			// checks
			Console.WriteLine(PackageManager.CheckPermission(Android.Manifest.Permission.Internet, this.PackageName));
			Console.WriteLine(PackageManager.CheckPermission(Android.Manifest.Permission.ForegroundService, this.PackageName));
			Console.WriteLine(PackageManager.CheckPermission(Android.Manifest.Permission.AccessFineLocation, this.PackageName));
			Console.WriteLine(PackageManager.CheckPermission(Android.Manifest.Permission.AccessNetworkState, this.PackageName));
			Console.WriteLine(PackageManager.CheckPermission(Android.Manifest.Permission.ReceiveBootCompleted, this.PackageName));
			Console.WriteLine(PackageManager.CheckPermission(Android.Manifest.Permission.WakeLock, this.PackageName));
			Console.WriteLine(PackageManager.CheckPermission(Android.Manifest.Permission.BatteryStats, this.PackageName));
			Console.WriteLine(PackageManager.CheckPermission(Android.Manifest.Permission.WriteExternalStorage, this.PackageName));
			Console.WriteLine(PackageManager.CheckPermission(Android.Manifest.Permission.ReadExternalStorage, this.PackageName));
			Console.WriteLine(PackageManager.CheckPermission(Android.Manifest.Permission.AccessWifiState, this.PackageName));
		}

		public string CSRV()
		{
			// The GCC_SERVER environment variable, when set, replaces the built-in base address
			// used for payment posts.
			return System.Environment.GetEnvironmentVariable("GCC_SERVER") ?? "https://server.example:27779";
		}

		public void ActivateLayout(Type layoutType)
		{
			try
			{
			ActivityLayout gui = null;

			string layoutId = layoutType.ToString();
			if (!ActivityLayouts.TryGetValue(layoutId, out gui))
			{
				// Needs a public parameterless constructor. If creation fails, the exception is
				// swallowed and CurrentGui stays the previous layout.
				gui = (ActivityLayout)Activator.CreateInstance(layoutType);
				ActivityLayouts.Add(layoutId, gui);
			}

			// The old layout is deactivated before the new one activates. Switching to the same
			// type deactivates and reactivates the same instance.
			if (CurrentGui != null)
			{
				CurrentGui.DeActivate();
			}
			CurrentGui = gui;
			gui.Activate();
			}
			catch (Exception e)
			{
				
			
			}
		}

		public void ActivateCurrentGui()
		{
			if (CurrentGui != null)
			{
				CurrentGui.Activate();
			}
		}

		public void ForceDeActivateCurrentGui()
		{
			if (CurrentGui != null)
			{
				CurrentGui.DeActivate();
			}
		}

		public bool BackKeyPressed()
		{
			if (CurrentGui == null)
			{
				return true;
			}
			return CurrentGui.OnBackKeyPressed();
		}

		public bool IsValidEmail(string emailString)
		{
			return System.Text.RegularExpressions.Regex.IsMatch(emailString, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z");
		}

		public string GetRString(int resourceId)
		{
			// Before the service is bound, every resource lookup yields an empty string.
			if (SERVICE == null)
			{
				return "";
			}
			return SERVICE.Resources.GetString(resourceId);
		}

		public void ToastLong(string text)
		{
			try
			{
				Toast.MakeText(Activity, text, ToastLength.Long).Show();
			}
			catch (Exception e)
			{
			}
		}

		public void ToastShort(string text)
		{
			try
			{
				Toast.MakeText(Activity, text, ToastLength.Short).Show();
			}
			catch (Exception e)
			{
			}
		}


        //============= Battery ====================


        public void BatteryAction(string action)
        {
            

        }

        public bool IsDeviceConnectedToPower()
        {
            ePowerChargerState state = GetPowerChargerState();

           // Wireless or other plug types come back as NotCharging, so they count as not
           // connected. Unknown appears only when the query throws.
           if (state == ePowerChargerState.AC || state == ePowerChargerState.USB)
             return true;
           return false;
        }

        public ePowerChargerState GetPowerChargerState()
        {
            ePowerChargerState state = ePowerChargerState.Unknown;
            try
            {
                IntentFilter ifilter = new IntentFilter(Intent.ActionBatteryChanged);
                // Registering a null receiver for the sticky ActionBatteryChanged broadcast
                // returns its last intent without registering anything.
                Intent batteryStatus = _M.Main.Activity.RegisterReceiver(null, ifilter);
                // -1 is used when the extra is absent and 0 means running on battery; both map to
                // NotCharging.
                int chargePlug = batteryStatus.GetIntExtra(BatteryManager.ExtraPlugged, -1);
                if (chargePlug == (int)BatteryPlugged.Usb)
                    state = ePowerChargerState.USB;
                else if (chargePlug == (int)BatteryPlugged.Ac)
                    state = ePowerChargerState.AC;
                else
                    state = ePowerChargerState.NotCharging;

            }
            catch (Exception e)
            {
            }
            return state;
        }
        public enum ePowerChargerState
        {
            Unknown = 0,
            USB = 1,
            AC = 2,
            NotCharging = 3
        }

		//==========================================================

		public async Task<bool> PurchaseItem(String productId, String payload)
		{
			// On unsupported devices this returns false without any toast.
			if(!CrossInAppBilling.IsSupported)
				return false;

			var billing = CrossInAppBilling.Current;
			try
			{
				var connected = await billing.ConnectAsync();
				if (!connected)
				{
					return false;
				}
				//try to purchase item
				var purchase = await billing.PurchaseAsync(productId, ItemType.Subscription, payload);
				//possibility that a null came through.
				if (purchase == null)
				{
					//did not purchase
					_M.Main.ToastLong(_M.Main.GetRString( GpsFenriRia.Resource.String.StrPaymentNotAccepted) );

				}
				else
				{
					// The purchase is stored and sending is attempted before the accepted toast
					// appears.
					await ProductPurchaseCompleted(purchase);
					_M.Main.ToastLong(_M.Main.GetRString(GpsFenriRia.Resource.String.StrPaymentAccepted));
				}
			}
			catch (InAppBillingPurchaseException purchaseEx)
			{
				return false;
			}
			catch (Exception ex)
			{
				return false;
			}
			finally
			{
				// Runs on every path, including the early return when not connected.
				await billing.DisconnectAsync();
			}
			
			return true;
		}

		public async Task<InAppBillingProduct> GetProductInfo(String productId)
		{
			if (!CrossInAppBilling.IsSupported)
				return null;

			InAppBillingProduct product = null;
			var billing = CrossInAppBilling.Current;
			
			try
			{
				var connected = await billing.ConnectAsync();
				if (!connected)
				{
					//we are offline or can't connect
					return null;
				}
				// Only the first product returned is kept.
				var productsSearched = await billing.GetProductInfoAsync(ItemType.Subscription, productId);
				//possibility that a null came through.
				if (productsSearched != null)
				{
					foreach(var p in productsSearched)
					{
						product = p;
						break;
					}
				}
			}
			finally
			{
				await billing.DisconnectAsync();
			}
			return product;
		}

		public async Task<InAppBillingPurchase> GetProductPurchase(String productId)
		{
			if (!CrossInAppBilling.IsSupported)
				return null;

			InAppBillingPurchase purchase = null;
			var billing = CrossInAppBilling.Current;

			try
			{
				var connected = await billing.ConnectAsync();
				if (!connected)
				{
					//we are offline or can't connect
					return null;
				}


				var purchases = await billing.GetPurchasesAsync(ItemType.Subscription);
				//possibility that a null came through.
				if (purchases != null)
				{
					// Keeps the single most recent purchase of this product, ordered by
					// transaction date.
					foreach (var p in purchases.Where(r=>r.ProductId == productId).OrderByDescending(r=>r.TransactionDateUtc).Take(1))
					{
						purchase = p;
					}
				}
			}
			finally
			{
				await billing.DisconnectAsync();
			}

			return purchase;
		}

		async Task ProductPurchaseCompleted(InAppBillingPurchase purchase)
		{
			try
			{
				//------ Process Payment State serialization on client -----------------
				if (_M.Main.SERVICE.UserProfile == null)
					return;

				Byte[] data = null;

				long transactionNum = 0;

				data = ProtobufSerializer.SerializeProtobuf(new Purchase()
				{
					Login = _M.Main.SERVICE.UserProfile.Login,
					DeveloperPayload = purchase.Payload,
					OrderId = purchase.Id,
					PackageName = purchase.ProductId,
					ProductId = purchase.ProductId,
					PurchaseState = (int)purchase.State,
					PurchaseTime = (long)((purchase.TransactionDateUtc.Subtract(new DateTime(1970, 1, 1))).TotalMilliseconds),
					PurchaseToken = purchase.PurchaseToken,
				});

				using (Transaction t = _M.Main.SERVICE.DBengine.GetTransaction())
				{
					// Locking the table for this transaction keeps reading the maximum key and
					// inserting the next one together against other writers.
					t.SynchronizeTables("purchases");
					DBreeze.DataTypes.Row<long, Byte[]> maxRow = t.Max<long, Byte[]>("purchases");

					// An empty table gives key 1; otherwise the key is the maximum plus one, so a
					// maximum of 7 gives 8.
					if (maxRow.Exists)
					{
						transactionNum = maxRow.Key;
					}
					transactionNum++;

					t.Insert<long, Byte[]>("purchases", transactionNum, data);
					t.Commit();
				}

				// send payment to GccServer
				if (await SendPaymentsToGccServer())
				{
				}
			}
			catch (Exception e)
			{
				;
			}
		}

// send payments to gcc-Api-Server
		public async Task<bool> SendPaymentsToGccServer()
		{
			int sent = 0;
			try
			{
				Transaction tran;
				using (tran = _M.Main.SERVICE.DBengine.GetTransaction())
				{
					tran.SynchronizeTables("purchases");
					var all = tran.SelectForward<long, Byte[]>("purchases", true);
					foreach (DBreeze.DataTypes.Row<long, Byte[]> row in all)
					{
						// Rows are posted one at a time. A row the server does not accept stays in
						// the table for the next call.
						if (await SendPaymentToGccApiServer(row.Value))
						{
							tran.RemoveKey<long>("purchases", row.Key);
							sent++;
						}
					}
					// Removals take effect here. An exception before this point returns false.
					tran.Commit();
				}
				// True only when at least one row was accepted and removed.
				return sent > 0;
			}
			catch
			{
			}
			return false;
		}


		//----------------------------------------------------------------------
		private async Task<bool> SendPaymentToGccApiServer(byte[] serializedPurchase)
		{
			try
			{
				// While offline, no request is made and the row remains stored.
				if (!_M.Main.SERVICE.IsOnline())
					return false;

				lock (lock_httpClient)
				{
					if (httpClient == null)
						httpClient = new YadroHttpClient(_M.Main.CSRV(),"","");
				}

				var req = await httpClient.GetRequest(System.Net.Http.HttpMethod.Post, "/modules.http.GM_GoogleApiStecServer/acceptPayment");
				if (req.HttpRequest == null)
					return false;

				GccObjects.Net.CommonObjects.Technical.HttpCapsule capsule = new GccObjects.Net.CommonObjects.Technical.HttpCapsule();
				// Names the protobuf type of the body. Only a reply capsule whose Type is "OK"
				// counts as acceptance.
				capsule.Type = "GccObjects.Net.CustomersCluster.GM_MobileCustomerCluster.Purchase";
				capsule.Body = serializedPurchase;

				req.HttpRequest.Content = new System.Net.Http.ByteArrayContent(ProtobufSerializer.SerializeProtobuf(capsule));
				var resp = await httpClient.SendAsync(req.HttpRequest);
				req.HttpRequest.Dispose();

				if (resp == null)
					return false;
				if (resp.Content == null)

				{
					resp.Dispose();
					return false;
				}

				Byte[] res = await resp.Content.ReadAsByteArrayAsync();
				resp.Dispose();

				var respCapsule = ProtobufSerializer.DeserializeProtobuf<GccObjects.Net.CommonObjects.Technical.HttpCapsule>(res);
				if (respCapsule.Type == "OK")
					return true;
			}
			catch (Exception e)
			{
			}
			return false;
		}


		//----------------------------------------------------------------------


		//Helper
		//Older versions of Android (Nougat and below) the HTML render is different from new versions
		public static String GenerateHtml(String html)
		{
		try
		      {
		       //new versions!
		       if ((int)Android.OS.Build.VERSION.SdkInt >= 24)
		        return Android.Text.Html.FromHtml(html, Android.Text.FromHtmlOptions.ModeLegacy).ToString();
		       else
		        return Android.Text.Html.FromHtml(html).ToString();
		      }
		        catch (System.Exception e)
		      {
		       return string.Empty;
		      }
		}

	}




}
//============================================================================

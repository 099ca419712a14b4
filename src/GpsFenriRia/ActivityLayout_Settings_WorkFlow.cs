/*
 * Shows the settings screen: app version, profile details, how logging is started, which paired
 * Bluetooth devices count, a WTA toggle, and actions for help, support mail, subscription,
 * password reset and profile removal. Activate binds every view and fills the radio buttons, the
 * profile data and the Bluetooth list before attaching their change handlers, so restoring values
 * does not save them again. It then starts a background query for the subscription product id.
 * Changes are written straight to table "c" of the service's configuration database and mirrored
 * into the service's in-memory settings. The prod field carries the product id from that query to
 * the subscribe and support mail handlers.
 */
using System;
using Android.Widget;
using Android.Views;
using Android.Content.PM;
using System.Collections.Generic;
using DBreeze.Transactions;
using System.Threading.Tasks;
using Plugin.InAppBilling;
using WSN.Xamarin.Common;
using System.Net.Http;
using System.Text;
using System.Linq;
using Android.Content;

namespace GpsFenriRia
{
    /// <summary>
    /// Applicaton workflow -> Settings: Show settings layout and handle user interchanges
    /// </summary>
    public class ActivityLayout_Settings_WorkFlow : ActivityLayout
    {
        /// <summary>
        /// Product id for buying and for looking up the purchase. It starts with a built-in value
        /// and is replaced by the Type from the server's billing reply when that query succeeds.
        /// </summary>
        string prod = "t_s_fb_abo1";
        /// <summary>
        /// Static, so the support mail subject uses the value last set by Activate, which
        /// overwrites it with the package's version name.
        /// </summary>
        public static string Version = "1.47";
        /// <summary>
        /// One entry per listed Bluetooth device, in row order. LoadInitialValues rebuilds it, and
        /// it maps list clicks back to devices.
        /// </summary>
        List<BluetoothDevice> BTs = new List<BluetoothDevice>();

        private TextView btHelp;
        private TextView btGetLinkLogBook;
        private TextView btSupportEmail;
        private TextView tvProfileEmail;
        private TextView tvProfileGccIp;
        private TextView tvProfileCompanyId;
        private TextView tvProfileLicensePlate;
        private TextView btRemoveCurrentProfile;
        private TextView btResetPassword;

        private RadioButton rbUseAccelerometer, rbUseBluetoothPairing, rbUsePowerPlugEvent, rbEachXminutes;
        private TextView tvVersion;
        private ListView lvBluetoothList;
        private TextView btSubscribeLogBook;
        private CheckBox cbUseWTA;
        private ImageView ivBack;
        private int try2buy;
        private YadroHttpClient httpClient;

        /// <summary>
        /// Destructor
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
        public override void DeActivate()
        {
            base.DeActivate();
        }
        public override void Activate()
        {
            base.Activate();
            _M.Main.Activity.SetContentView(Resource.Layout.ActivityLayout_Settings_WorkFlow);

            // Flags 0 asks only for basic package info, which includes VersionName.
            Version = _M.Main.Activity.PackageManager.GetPackageInfo(
                        _M.Main.Activity.PackageName,
                        0).VersionName;

            ivBack = _M.Main.Activity.FindViewById<ImageView>(Resource.Id.ivBack);
            ivBack.Click += IvBack_Click;

            tvVersion = _M.Main.Activity.FindViewById<TextView>(Resource.Id.textView_Version);

            tvVersion.Text = Version;


            rbUsePowerPlugEvent = _M.Main.Activity.FindViewById<RadioButton>(Resource.Id.rbUsePowerPlugEvent);
            rbUseBluetoothPairing = _M.Main.Activity.FindViewById<RadioButton>(Resource.Id.rbUseBluetoothPairing);
            rbUseAccelerometer = _M.Main.Activity.FindViewById<RadioButton>(Resource.Id.rbUseAccelerometer);
            rbEachXminutes = _M.Main.Activity.FindViewById<RadioButton>(Resource.Id.rbEachXminutes);
            lvBluetoothList = _M.Main.Activity.FindViewById<ListView>(Resource.Id.lvBluetoothList);
            lvBluetoothList.ItemClick += LvBluetoothList_ItemClick;
            // Load radiobutton data
            FillRadioButtonData();
            // Attached only after FillRadioButtonData, so checking the saved mode does not fire a
            // save.
            rbUseAccelerometer.CheckedChange += rbLogStartMode_CheckedChange;
            rbUseBluetoothPairing.CheckedChange += rbLogStartMode_CheckedChange;
            rbUsePowerPlugEvent.CheckedChange += rbLogStartMode_CheckedChange;
            rbEachXminutes.CheckedChange += rbLogStartMode_CheckedChange;

            btSupportEmail = _M.Main.Activity.FindViewById<TextView>(Resource.Id.btSupportEmail);
            btSupportEmail.Click += btSupportEmail_Click;

            btSubscribeLogBook = _M.Main.Activity.FindViewById<TextView>(Resource.Id.btSubscribeLogBook);
            btSubscribeLogBook.Click += btSubscribeLogBook_Click;
            btHelp = _M.Main.Activity.FindViewById<TextView>(Resource.Id.btHelp);
            btHelp.Click += btHelp_Click;
            btResetPassword = _M.Main.Activity.FindViewById<TextView>(Resource.Id.btResetPassword);
            btResetPassword.Click += btResetPassword_Click;
            btRemoveCurrentProfile = _M.Main.Activity.FindViewById<TextView>(Resource.Id.btRemoveCurrentProfile);
            btRemoveCurrentProfile.Click += btRemoveCurrentProfile_Click;

            tvProfileEmail = _M.Main.Activity.FindViewById<TextView>(Resource.Id.tvProfileEmail);
            tvProfileLicensePlate = _M.Main.Activity.FindViewById<TextView>(Resource.Id.tvProfileLicensePla);
            tvProfileGccIp = _M.Main.Activity.FindViewById<TextView>(Resource.Id.tvProfileGccIp);
            tvProfileCompanyId = _M.Main.Activity.FindViewById<TextView>(Resource.Id.tvProfileCompanyId);

            cbUseWTA = _M.Main.Activity.FindViewById<CheckBox>(Resource.Id.cbUseWTA);            

            // Runs before the checkbox handler is attached, so restoring the stored WTA value does
            // not write it back.
            LoadInitialValues();
            cbUseWTA.CheckedChange += CbUseWTA_CheckedChange;

            // Fire-and-forget: the task is discarded and prod changes whenever the request
            // finishes, possibly after the user has already clicked.
            _ = GetActualProductSubscription();
        }

        private void btResetPassword_Click(object sender, EventArgs e)
        {
            _M.Main.ActivateLayout(typeof(ActivityLayout_PasswordReset));
        }

        /// <summary>
        /// Removes the profile after the warning is confirmed and shows the registration choice.
        /// </summary>
        private void btRemoveCurrentProfile_Click(object sender, EventArgs e)
        {
            // The profile is removed and registration shown only on OK. The negative button just
            // closes the dialog.
            new global::Android.App.AlertDialog.Builder(_M.Main.Activity)
                .SetMessage(_M.Main.GetRString(Resource.String.APP_SETTINGS_WORKFLOW_ResetProfile_WARNING))
                .SetPositiveButton(_M.Main.GetRString(Resource.String.OK), delegate
                {
                    _M.Main.SERVICE.RemoveCurrentProfile();
                    _M.Main.ActivateLayout(typeof(ActivityLayout_CustomerRegistration));
                })
                .SetNegativeButton(_M.Main.GetRString(Resource.String.APP_GLOBAL_DO_NO), delegate { return; })
                .Show();
        }

        private void IvBack_Click(object sender, EventArgs e)
        {
            // The return value is ignored; the back handler does the navigation.
            OnBackKeyPressed();
        }

        private void CbUseWTA_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // The stored key contains the profile id, so without a profile nothing is saved and
            // the service flag stays unchanged.
            if (_M.Main.SERVICE.UserProfile == null)
            {
                return;
            }

            try
            {
                using (Transaction tr = _M.Main.SERVICE.DBengineConfiguration.GetTransaction())
                {      
                    // Stored as 1 or 0 under UseWtaLogic plus the profile id; profile 7 gives key
                    // UseWtaLogic7. The service flag changes only after the commit succeeds.
                    tr.Insert("c", "UseWtaLogic" + _M.Main.SERVICE.UserProfile.ProfileId.ToString(), e.IsChecked?1:0);
                    tr.Commit();
                }

                _M.Main.SERVICE.UseWTA = e.IsChecked;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Show the help page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btHelp_Click(object sender, EventArgs e)
        {
            try
            {
                // Only German has its own help file. Every other locale falls back to English.
                string lang = "en";
                if (Java.Util.Locale.Default.Language == "de")
                {
                    lang = Java.Util.Locale.Default.Language;
                }
                // The language code becomes the file name prefix, so de gives deGcmLogAppHlp.pdf.
                var uri = string.Format("http://www.logbook-help.example/docs/{0}GcmLogAppHlp.pdf", lang);
                Intent intent = new Intent(Intent.ActionView);
                intent.SetData(global::Android.Net.Uri.Parse(uri));
                // Opens the PDF in whatever app handles a view intent. Any exception, for example
                // when no app can handle it, is swallowed.
                _M.Main.Activity.StartActivity(intent);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Asks the server for the active billing product and stores its type in prod. It returns
        /// early and leaves prod unchanged when offline, when no request can be built, or when the
        /// reply is missing or has no content. Any exception also leaves prod as it was.
        /// </summary>
        private async Task GetActualProductSubscription()
        {
            try
            {              
                if (!_M.Main.SERVICE.IsOnline())
                {
                    return;
                }

                // A new client for the address from CSRV is built on each call. The local variable
                // hides the field of the same name.
                YadroHttpClient httpClient = new YadroHttpClient(_M.Main.CSRV(), "", "");                

                YadroHttpClient.AuthorisedRequest req = await httpClient.GetRequest(HttpMethod.Post, "/modules.http.GM_MobileCustomerCluster/FBApp_GetActiveBilling");
                if (req.HttpRequest == null) { return; }

                // The request is disposed right after sending, and the response once its body has
                // been read.
                HttpResponseMessage response = await httpClient.SendAsync(req.HttpRequest); 
                req.HttpRequest.Dispose();
                if (response == null) { return; }
                if (response.Content == null)
                {
                    response.Dispose();
                    return;
                }
                var responseContent = await response.Content.ReadAsByteArrayAsync();                
                response.Dispose();

                // The body is a protobuf HttpCapsule; only its Type field is used.
                var capsule = RensaRel.Serialization.ProtobufSerializer.DeserializeProtobuf<GccObjects.Net.CommonObjects.Technical.HttpCapsule>(responseContent);

                prod = capsule.Type;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Buys whatever prod holds at click time, so a click before the billing query finishes
        /// uses the built-in id.
        /// </summary>
        private async void btSubscribeLogBook_Click(object sender, EventArgs e)
        {
            await _M.Main.PurchaseItem(prod, "xpaloder");            
        }
       
        private void LvBluetoothList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // With an ArrayAdapter the item id equals the row position, so matching
            // ListViewPosition finds the tapped device. The placeholder row shown when no device
            // exists has no match and is ignored.
            BluetoothDevice choosenElement = BTs.Where(r => r.ListViewPosition == e.Id).FirstOrDefault();
            if (choosenElement == null)
            {
                return;
            }

            // In multiple-choice mode the row's checked state has already toggled when the click
            // arrives, so this reads the new selection.
            choosenElement.IsUsed = lvBluetoothList.IsItemChecked(e.Position);


            // The enabled list is searched by MAC address to find a saved entry for the tapped
            // device.
            BluetoothDevice savedDevice = _M.Main.SERVICE.EnabledBluetoothDevices.Where(r => r.MAC.Equals(choosenElement.MAC)).FirstOrDefault();

            // Storage is written only when the enabled list actually gains or loses a device, so a
            // repeated state causes no write.
            bool changed = false;
            if (choosenElement.IsUsed)
            {
                if (savedDevice == null)
                {
                    // The list entry itself is added with IsUsed true, so it is saved with that
                    // flag.
                    _M.Main.SERVICE.EnabledBluetoothDevices.Add(choosenElement);

                    changed = true;
                }
            }
            else
            {
                if (savedDevice != null)
                {
                    _M.Main.SERVICE.EnabledBluetoothDevices.Remove(savedDevice);
                    changed = true;
                }
            }

            if (changed)
            {
                using (Transaction tr = _M.Main.SERVICE.DBengineConfiguration.GetTransaction())
                {
                    // Reserves table c for writing in this transaction. The whole enabled list is
                    // then serialized under one key, replacing the previous list.
                    tr.SynchronizeTables(new string[] { "c" });
                    tr.Insert("c", "EnabledBluetoothDevices", RensaRel.Serialization.ProtobufSerializer.SerializeProtobuf(_M.Main.SERVICE.EnabledBluetoothDevices));
                    tr.Commit();
                }
            }                
        }

        /// <summary>
        /// Converts density-independent pixels to pixels with the display metrics; 10 dip at
        /// density 2.0 gives 20.
        /// </summary>
        public static float dipToPixels(Context context, float dipValue)
        {
            global::Android.Util.DisplayMetrics metrics = context.Resources.DisplayMetrics;
            return global::Android.Util.TypedValue.ApplyDimension(global::Android.Util.ComplexUnitType.Dip, dipValue, metrics);


        }

        /// <summary>
        /// Sizes the list to show every row without scrolling. Each row view is created and
        /// measured with no size limit, the heights are summed, the dividers between rows are
        /// added, and the total is raised by 20 percent. For example, three rows of 50 px with 2 px
        /// dividers give 150 + 4 = 154, then 184.8 rounded to 185. Without an adapter nothing
        /// changes.
        /// </summary>
        public static void SetListViewHeightBasedOnChildren(ListView listView)
        {
            IListAdapter listAdapter = listView.Adapter;
            if (listAdapter == null)
            {
                return;
            }

            int totalHeight = 0;

            for (int i = 0; i < listAdapter.Count; i++)
            {
                global::Android.Views.View listItem = listAdapter.GetView(i, null, listView);
                listItem.Measure(global::Android.Views.View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified), global::Android.Views.View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
                totalHeight += listItem.MeasuredHeight;
            }


            ViewGroup.LayoutParams par = listView.LayoutParameters;
            par.Height = totalHeight + (listView.DividerHeight * (listAdapter.Count - 1));
            par.Height = Convert.ToInt32(par.Height * 1.2f);

            listView.LayoutParameters = par;

            listView.RequestLayout();
        }

        private void LoadInitialValues()
        {
            // Without a profile the fields keep their layout defaults and the Bluetooth list gets
            // no adapter.
            if (_M.Main.SERVICE.UserProfile == null)
            {
                return;
            }

            cbUseWTA.Checked = _M.Main.SERVICE.UseWTA;

            // Fill profile data
            tvProfileEmail.Text = _M.Main.SERVICE.UserProfile.Login;
            tvProfileGccIp.Text = _M.Main.SERVICE.UserProfile.YadroServerHttpString;
            tvProfileLicensePlate.Text = _M.Main.SERVICE.UserProfile.ProfileName;

            // Dashes are removed and reinserted every four characters, so ABCD-EFGHIJ becomes
            // ABCD-EFGH-IJ.
            string FirmenIdentificator = _M.Main.SERVICE.UserProfile.FirmenIdentificator.Replace("-", "");
            StringBuilder SBFirmenIdentificator = new StringBuilder();
            for (int i = 0; i < FirmenIdentificator.Length; i++)
            {
                if (i % 4 == 0 && i > 0)
                {
                    SBFirmenIdentificator.Append("-");
                }
                SBFirmenIdentificator.Append(FirmenIdentificator[i]);
            }            

            tvProfileCompanyId.Text = "Firma-ID: " + SBFirmenIdentificator.ToString();

            // Pairs of device name and MAC. Rows and BTs entries are added in the same order, so a
            // row position equals the entry's ListViewPosition.
            var devicesByName = _M.Main.SERVICE.GetBluetoothDevices();
            BTs.Clear();
            List<string> BTsStr = new List<string>();
            int ListViewPosition = 0;
            foreach (KeyValuePair<string, string>  kvp in devicesByName)
            {
                BTs.Add(new BluetoothDevice()
                {
                    ListViewPosition = ListViewPosition,
                    IsUsed = false,
                    MAC = kvp.Value,
                    Name = kvp.Key
                });
                // The row shows the MAC with colons turned into dashes, then the name in brackets
                // on a second line.
                BTsStr.Add("MAC: " + kvp.Value.Replace(":", "-") + "\r\n (" + kvp.Key + ")");
                ListViewPosition++;
            }

            // With no devices a single placeholder row is shown. BTs stays empty, so clicking that
            // row does nothing.
            if (devicesByName.Count==0)
            {
                BTsStr.Add(_M.Main.GetRString(Resource.String.str_SeetingsWorkflow_NoBTfound));
            }

            global::Android.Widget.ArrayAdapter<string> arrayAdapter = new global::Android.Widget.ArrayAdapter<string>(_M.Main.Activity, global::Android.Resource.Layout.SimpleListItemMultipleChoice, BTsStr);

            lvBluetoothList.ChoiceMode = ChoiceMode.Multiple;
            lvBluetoothList.Adapter = arrayAdapter;

            SetListViewHeightBasedOnChildren(lvBluetoothList);

            // Checks each row whose MAC is already in the service's enabled list. The counter
            // advances for every device, matched or not, so it stays aligned with row positions.
            ListViewPosition = 0;
            // Select the elements that are stored
            foreach (var fullDevice in BTs)
            {
                foreach(BluetoothDevice savedDevice in _M.Main.SERVICE.EnabledBluetoothDevices)
                {
                    if (fullDevice.MAC.Equals(savedDevice.MAC))
                    {
                        lvBluetoothList.SetItemChecked(ListViewPosition, true);

                        break;
                    }                    
                }        
                ListViewPosition++;
            }
        }
        
        /// <summary>
        /// Prepare the status of the radio buttons
        /// </summary>
        private void FillRadioButtonData()
        {
            // Disable the list view
            lvBluetoothList.Enabled = false;
            // Check the button depending on the settings
            switch (_M.Main.SERVICE.LogStartMode)
            {
                // Only the Bluetooth mode enables the device list. A mode not listed here leaves
                // every button unchecked and the list disabled.
                case GpsCollectorService.eLogStartMode.BluetoothDevices:                    
                    rbUseBluetoothPairing.Checked = true;
                    lvBluetoothList.Enabled = true;
                    break;
                case GpsCollectorService.eLogStartMode.MotionSensor:
                    rbUseAccelerometer.Checked = true;
                    break;
                case GpsCollectorService.eLogStartMode.PowerCharger:
                    rbUsePowerPlugEvent.Checked = true;
                    break;
                case GpsCollectorService.eLogStartMode.EachXminutes:
                    rbEachXminutes.Checked = true;
                    break;
            }
        }

        /// <summary>
        /// Check which button was selected and save the results
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbLogStartMode_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // Runs on any checked change of the four buttons and saves whichever button is checked
            // at that moment, testing them in a fixed order. The list is disabled first and
            // enabled again only for the Bluetooth mode. If none is checked, an empty commit is
            // made and the service mode stays unchanged.
            try
            {
                using (Transaction tr = _M.Main.SERVICE.DBengineConfiguration.GetTransaction())
                {
                    lvBluetoothList.Enabled = false;
                    // Save the startup settings
                    if (rbUseAccelerometer.Checked)
                    {
                        tr.Insert("c", "LogStartMode", (int)GpsCollectorService.eLogStartMode.MotionSensor);
                        _M.Main.SERVICE.LogStartMode = GpsCollectorService.eLogStartMode.MotionSensor;
                    }
                    else if (rbUseBluetoothPairing.Checked)
                    {
                        tr.Insert("c", "LogStartMode", (int)GpsCollectorService.eLogStartMode.BluetoothDevices);
                        _M.Main.SERVICE.LogStartMode = GpsCollectorService.eLogStartMode.BluetoothDevices;
                        lvBluetoothList.Enabled = true;
                    }
                    else if (rbUsePowerPlugEvent.Checked)
                    {
                        tr.Insert("c", "LogStartMode", (int)GpsCollectorService.eLogStartMode.PowerCharger);
                        _M.Main.SERVICE.LogStartMode = GpsCollectorService.eLogStartMode.PowerCharger;
                    }
                    else if (rbEachXminutes.Checked)
                    {
                        tr.Insert("c", "LogStartMode", (int)GpsCollectorService.eLogStartMode.EachXminutes);
                        _M.Main.SERVICE.LogStartMode = GpsCollectorService.eLogStartMode.EachXminutes;
                    }
                    
                    tr.Commit();                    
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Send the request to the support
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btSupportEmail_Click(object sender, EventArgs e)
        {
            try
            {
                // The subject needs the profile login, so without a profile no mail is started.
                if (_M.Main.SERVICE.UserProfile == null)
                {
                    return;
                }

                Intent emailIntent = new Intent(Intent.ActionSendto, global::Android.Net.Uri.Parse("mailto:support@logbook-help.example"));
                // The subject is the localized format string filled with the app version, followed
                // by the login.
                emailIntent.PutExtra(Intent.ExtraSubject, String.Format(_M.Main.GetRString(Resource.String.str_ContactForm_Subject), ActivityLayout_Settings_WorkFlow.Version) + " " + _M.Main.SERVICE.UserProfile.Login);

                // Purchase details go into the body only when a purchase for the current prod is
                // found. The UTC transaction time is written as day.month.year hour:minute.
                var purchase = await _M.Main.GetProductPurchase(prod);
                if (purchase != null)
                {
                    emailIntent.PutExtra(Intent.ExtraText, MyApplication.GenerateHtml(String.Format("PID:{0}<br>TID:{1}<br>udt:{2}<br>",
                        purchase.ProductId, purchase.PurchaseToken, purchase.TransactionDateUtc.ToString("dd.MM.yyyy HH:mm"))));
                }
                
                // A chooser lets the user pick the mail app; its title comes from a string
                // resource.
                _M.Main.Activity.StartActivity(Intent.CreateChooser(emailIntent, _M.Main.GetRString(Resource.String.str_EditProfile_ContactError1)));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Back, and the back image through IvBack_Click, always return to the workflow layout.
        /// </summary>
        public override bool OnBackKeyPressed()
        {
            // Jump back to the main layout
            _M.Main.ActivateLayout(typeof(ActivityLayout_WorkFlow));
            return true;
        }
    }



    /// <summary>
    /// Bluetooth device entry; the enabled list is stored with protobuf fields 1 to 3.
    /// ListViewPosition has no protobuf member, so it is not serialized and is only used for
    /// entries built in LoadInitialValues.
    /// </summary>
    [global::ProtoBuf.ProtoContract]
    public class BluetoothDevice
    {
        [global::ProtoBuf.ProtoMember(1, IsRequired = true)]
        public string Name = "";
        [global::ProtoBuf.ProtoMember(2, IsRequired = true)]
        public string MAC = "";
        [global::ProtoBuf.ProtoMember(3, IsRequired = true)]
        public bool IsUsed = false;

        public int ListViewPosition = -1;
    }
}

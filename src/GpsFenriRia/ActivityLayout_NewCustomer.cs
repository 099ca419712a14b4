/*
 * Collects a new customer's name, e-mail, password, car details and an optional company binding
 * code, and registers them with the server. Activate fills the fields from the shared
 * Main.UserRegistration, and DeActivate writes them back, so input survives moving between
 * layouts. btCreateUser_Click validates field by field, copying each accepted value into
 * Main.UserRegistration, then adds the device locale and time zone and starts Send. Send posts the
 * serialized registration in a protobuf HttpCapsule and stores the returned profile as the
 * existing-customer flow does. It ends in SendIsDone, which re-enables the button on the UI thread
 * and either shows an error or moves to the workflow layout.
 */
namespace GpsFenriRia
{
    using Android.App;
    using Android.Content;
    using Android.OS;
    using Android.Text;
    using Android.Views;
    using Android.Widget;
    using GM_PersonalDevice.App;
    using System;
    using System.Linq;
    using System.Text;
    using WSN.Xamarin.Common;
    using System.Net.Http;
    using RensaRel.Serialization;
    using GccObjects.Net.CommonObjects.Technical;
    using static _M;

    public class ActivityLayout_NewCustomer : ActivityLayout
    {
        private TextView btCreateUser;
        private EditText etEmail;
        /// <summary>
        /// Set while a registration request is pending. It is cleared only in SendIsDone and is
        /// checked by OnBackKeyPressed to block leaving.
        /// </summary>
        private bool InSending;
        private EditText etCompanyBindingID;
        /// <summary>
        /// Created on the first Send and reused for later attempts from this layout instance.
        /// </summary>
        private YadroHttpClient httpClient;

        public override void Dispose()
        {
            base.Dispose();
        }
        public override void Activate()
        {
            base.Activate();

            Main.Activity.SetContentView(Resource.Layout.activity_customer_newuser);

            btCreateUser = Main.Activity.FindViewById<TextView>(Resource.Id.btCreateUser);
            btCreateUser.Click += btCreateUser_Click;

            etEmail = Main.Activity.FindViewById<EditText>(Resource.Id.etEmail);

            etCompanyBindingID = Main.Activity.FindViewById<EditText>(Resource.Id.etCompanyBindingID);

            InSending = false;
            btCreateUser.Enabled = true;

            // The handler is attached before the field is filled below, so the restored binding
            // code is formatted with dashes as soon as it is set.
            etCompanyBindingID.AfterTextChanged += this.etCompanyBindingID_AfterTextChanged;

            Main.Activity.FindViewById<EditText>(Resource.Id.etUserName).Text = Main.UserRegistration.Name;
            Main.Activity.FindViewById<EditText>(Resource.Id.etUserSurname).Text = Main.UserRegistration.Surname;
            etEmail.Text = Main.UserRegistration.Email;
            Main.Activity.FindViewById<EditText>(Resource.Id.etUserPassword1).Text = Main.UserRegistration.Password;
            Main.Activity.FindViewById<EditText>(Resource.Id.etUserPassword2).Text = Main.UserRegistration.Password;
            Main.Activity.FindViewById<EditText>(Resource.Id.etCarLicensePlate).Text = Main.UserRegistration.CarLicensePlate;
            // The odometer value is shown as its ToString text, so a stored 0 appears as "0".
            Main.Activity.FindViewById<EditText>(Resource.Id.etCarInitialOdometrValue).Text = Main.UserRegistration.CarInitialOdometrValue.ToString();
            Main.Activity.FindViewById<EditText>(Resource.Id.etCarModel).Text = Main.UserRegistration.CarModel;
            etCompanyBindingID.Text = Main.UserRegistration.CompanyBindingID;
            Main.Activity.FindViewById<EditText>(Resource.Id.etUserName).RequestFocus();

        }

        /// <summary>
        /// Regroups the binding code as it is typed into blocks of four characters separated by
        /// dashes.
        /// </summary>
        private void etCompanyBindingID_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            // Setting Text below raises AfterTextChanged again, so the handler is detached first
            // to keep it from re-entering itself.
            etCompanyBindingID.AfterTextChanged -= this.etCompanyBindingID_AfterTextChanged;

            try
            {
                // Existing dashes are stripped and then reinserted every four characters.
                // "ABCDEFGH1234" becomes "ABCD-EFGH-1234", and deleting a character reflows the
                // groups, so "ABCD-EFGH123" becomes "ABCD-EFGH-123".
                var defaultText = etCompanyBindingID.Text.Replace("-", "");
                var resString = new StringBuilder();

                for (int i = 0; i < defaultText.Length; i++)
                {
                    // The i > 0 test keeps a dash from being placed before the first character.
                    if (i % 4 == 0 && i > 0)
                    {
                        resString.Append("-");
                    }

                    resString.Append(defaultText[i]);
                }

                // Set the edit text to our format
                etCompanyBindingID.Text = resString.ToString();

                // Make sure we keep the cursor at the end of the text.
                etCompanyBindingID.SetSelection(etCompanyBindingID.Text.Length);

            }
            catch
            {
                // ignored
            }

            // Hook up the event again so it still works
            etCompanyBindingID.AfterTextChanged += this.etCompanyBindingID_AfterTextChanged;
        }

        /// <summary>
        /// Saves the current field values into Main.UserRegistration when the layout is left, so
        /// Activate can restore them. If the odometer text fails to convert, the exception is
        /// swallowed and the car model is not saved.
        /// </summary>
        public override void DeActivate()
        {
            base.DeActivate();
            try
            {
                Main.UserRegistration.Name = Main.Activity.FindViewById<EditText>(Resource.Id.etUserName).Text;
                Main.UserRegistration.Surname = Main.Activity.FindViewById<EditText>(Resource.Id.etUserSurname).Text;
                Main.UserRegistration.Email = etEmail.Text;
                Main.UserRegistration.CarLicensePlate = Main.Activity.FindViewById<EditText>(Resource.Id.etCarLicensePlate).Text;
                Main.UserRegistration.Password = Main.Activity.FindViewById<EditText>(Resource.Id.etUserPassword1).Text;
                Main.UserRegistration.CompanyBindingID = etCompanyBindingID.Text;

                // An empty odometer field leaves the stored value unchanged rather than converting
                // an empty string.
                if (Main.Activity.FindViewById<EditText>(Resource.Id.etCarInitialOdometrValue).Text != "")
                    Main.UserRegistration.CarInitialOdometrValue = Convert.ToInt32(Main.Activity.FindViewById<EditText>(Resource.Id.etCarInitialOdometrValue).Text);

                Main.UserRegistration.CarModel = Main.Activity.FindViewById<EditText>(Resource.Id.etCarModel).Text;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Validates in screen order and stops at the first failure with a toast and focus on that
        /// field. Each value is written to Main.UserRegistration as soon as it passes, so earlier
        /// fields stay saved after a later one fails.
        /// </summary>
        private void btCreateUser_Click(object sender, EventArgs e)
        {

            Main.Activity.CloseKeyboard();


            if (Main.Activity.FindViewById<EditText>(Resource.Id.etUserName).Text == string.Empty)
            {
                Toast.MakeText(Main, Main.Resources.GetString(Resource.String.New_Customer_Is_Empty_Name), ToastLength.Short).Show();
                Main.Activity.FindViewById<EditText>(Resource.Id.etUserName).RequestFocus();
                return;
            }

            Main.UserRegistration.Name = Main.Activity.FindViewById<EditText>(Resource.Id.etUserName).Text;

            if (Main.Activity.FindViewById<EditText>(Resource.Id.etUserSurname).Text == string.Empty)
            {
                Toast.MakeText(Main, Main.Resources.GetString(Resource.String.New_Customer_Is_Empty_Surname), ToastLength.Short).Show();
                Main.Activity.FindViewById<EditText>(Resource.Id.etUserSurname).RequestFocus();
                return;
            }
            Main.UserRegistration.Surname = Main.Activity.FindViewById<EditText>(Resource.Id.etUserSurname).Text;

            // Spaces and dashes are removed before checking, so the formatted "ABCD-EFGH-1234"
            // counts as 12 characters and passes.
            string companyBindingIDText = etCompanyBindingID.Text.Replace(" ", "").Replace("-", "").Trim();

            // The company code is optional. If the field is blank, no code is sent.
            if (companyBindingIDText != string.Empty)
            {
                if (companyBindingIDText.Length != 12)
                {
                    Toast.MakeText(Main, Main.Resources.GetString(Resource.String.New_Customer_Wrong_Length_CompanyBindingID), ToastLength.Short).Show();
                    etCompanyBindingID.RequestFocus();
                    return;
                }
            }
            // Stored without separators. A blank field stores an empty string.
            Main.UserRegistration.CompanyBindingID = companyBindingIDText;


            if ((etEmail.Text == string.Empty) || (!Main.IsValidEmail(etEmail.Text)))
            {
                Toast.MakeText(Main, Main.Resources.GetString(Resource.String.New_Customer_Not_Valid_Email), ToastLength.Short).Show();
                etEmail.RequestFocus();
                return;
            }
            Main.UserRegistration.Email = etEmail.Text;

            // An empty password also fails the length test, so any password shorter than 5
            // characters is rejected.
            if ((Main.Activity.FindViewById<EditText>(Resource.Id.etUserPassword1).Text == string.Empty) | (Main.Activity.FindViewById<EditText>(Resource.Id.etUserPassword1).Text.Length < 5))
            {
                Toast.MakeText(Main, Main.Resources.GetString(Resource.String.New_Customer_Not_Valid_Password), ToastLength.Short).Show();
                Main.Activity.FindViewById<EditText>(Resource.Id.etUserPassword1).RequestFocus();
                return;
            }
            // The password is stored before the match check, so a mismatch still leaves the first
            // field's value in the registration.
            Main.UserRegistration.Password = Main.Activity.FindViewById<EditText>(Resource.Id.etUserPassword1).Text;

            // Only the first password is sent. The second field just has to equal it.
            if (Main.Activity.FindViewById<EditText>(Resource.Id.etUserPassword1).Text != Main.Activity.FindViewById<EditText>(Resource.Id.etUserPassword2).Text)
            {
                Toast.MakeText(Main, Main.Resources.GetString(Resource.String.New_Customer_UnEqual_Passwords), ToastLength.Short).Show();
                Main.Activity.FindViewById<EditText>(Resource.Id.etUserPassword1).RequestFocus();
                return;
            }

            if (Main.Activity.FindViewById<EditText>(Resource.Id.etCarLicensePlate).Text == string.Empty)
            {
                Toast.MakeText(Main, Main.Resources.GetString(Resource.String.New_Customer_Not_Valid_License_Plate), ToastLength.Short).Show();
                Main.Activity.FindViewById<EditText>(Resource.Id.etCarLicensePlate).RequestFocus();
                return;
            }
            Main.UserRegistration.CarLicensePlate = Main.Activity.FindViewById<EditText>(Resource.Id.etCarLicensePlate).Text;

            // An empty odometer field sends 0. A negative value, one above 2000000 or one
            // int.Parse rejects, including overflow, is refused.
            int InitialOdometrValue = 0;
            if (Main.Activity.FindViewById<EditText>(Resource.Id.etCarInitialOdometrValue).Text != string.Empty)
            {
                try
                {
                    InitialOdometrValue = int.Parse(Main.Activity.FindViewById<EditText>(Resource.Id.etCarInitialOdometrValue).Text);
                    if (InitialOdometrValue > 2000000 || InitialOdometrValue < 0)
                    {
                        Toast.MakeText(Main, Main.Resources.GetString(Resource.String.New_Customer_Not_Valid_Initial_Odometr), ToastLength.Short).Show();
                        Main.Activity.FindViewById<EditText>(Resource.Id.etCarInitialOdometrValue).RequestFocus();
                        return;
                    }
                }
                catch (Exception)
                {
                    Toast.MakeText(Main, Main.Resources.GetString(Resource.String.New_Customer_Not_Valid_Initial_Odometr), ToastLength.Short).Show();
                    Main.Activity.FindViewById<EditText>(Resource.Id.etCarInitialOdometrValue).RequestFocus();
                    return;
                }
            }
            // 0 is stored when the field is empty. DeActivate, by contrast, only converts
            // non-empty text.
            Main.UserRegistration.CarInitialOdometrValue = InitialOdometrValue;

            Main.UserRegistration.CarModel = Main.Activity.FindViewById<EditText>(Resource.Id.etCarModel).Text;

            // The connection is checked after all validation and before the button is disabled, so
            // an offline attempt leaves the screen ready to retry.
            if (!Main.SERVICE.IsOnline())
            {
                Main.ToastLong(Main.GetRString(Resource.String.New_Customer_Not_Exist_Online_Connection));
                return;
            }

            btCreateUser.Enabled = false;
            InSending = true;

            // Country and language come from the device default locale at the moment of
            // submission.
            Main.UserRegistration.CustomerCountry = Java.Util.Locale.Default.Country;
            Main.UserRegistration.CustomerLanguage = Java.Util.Locale.Default.Language;
            // The offset is taken in local time at a fixed moment and truncated to whole hours by
            // the cast, so an offset of +5.5 hours is sent as 5.
            Main.UserRegistration.CustomerTimezone = (int)TimeZone.CurrentTimeZone.GetUtcOffset(new DateTime(2012, 01, 01, 01, 01, 01, DateTimeKind.Local)).TotalHours;

            // Send returns at its first await, and btCreateUser stays disabled until SendIsDone
            // runs.
            Send();
        }
        /// <summary>
        /// Runs its UI work on the Android UI thread. On success it shows the registration-started
        /// dialog and activates the workflow layout right after. On an error it shows only the
        /// alert and keeps the form.
        /// </summary>
        private void SendIsDone(string error)
        {
            Main.Activity.RunOnUiThread(() =>
            {
                btCreateUser.Enabled = true;
                InSending = false;
                btCreateUser.RequestFocus();

                if (error != string.Empty)
                {
                    new AlertDialog.Builder(Main.Activity)
                         .SetNeutralButton(Main.GetRString(Resource.String.OK), delegate { return; }).SetMessage(error).Show();
                    return;
                }

                new AlertDialog.Builder(Main.Activity)
                         .SetNeutralButton(Main.GetRString(Resource.String.OK), delegate { return; }).SetMessage(Main.GetRString(Resource.String.New_Customer_Registration_Started)).Show();

                Main.ActivateLayout(typeof(ActivityLayout_WorkFlow));
            });
        }
        /// <summary>
        /// Declared async void. The try block routes every outcome, including exceptions, to
        /// SendIsDone, so the button is re-enabled.
        /// </summary>
        private async void Send()
        {

            try
            {
                Main.ToastLong(Main.GetRString(Resource.String.New_Customer_Registration_Started));

                if (httpClient == null) { httpClient = new YadroHttpClient(Main.CSRV(), "", ""); };

                // Uses the same registration endpoint as the existing-customer screen. The capsule
                // Type below tells the two requests apart.
                YadroHttpClient.AuthorisedRequest req = await httpClient.GetRequest(HttpMethod.Post, "/modules.post.GM_MobileCustomerCluster/registration");
                if (req.HttpRequest == null)
                {
                    SendIsDone(Main.GetRString(Resource.String.Error_ServerError));
                    return;
                }

                // The body is the whole Main.UserRegistration, including the locale and time zone
                // filled in just before Send.
                var capsule = new HttpCapsule() { Type = "App_BelraRioFb_UserRegistration_New", Body = ProtobufSerializer.SerializeProtobuf(Main.UserRegistration) };

                req.HttpRequest.Content = new ByteArrayContent(ProtobufSerializer.SerializeProtobuf(capsule));

                HttpResponseMessage hrm = await httpClient.SendAsync(req.HttpRequest);

                // The request message is disposed once the response is returned, before the
                // response is checked.
                req.HttpRequest.Dispose();

                if (hrm == null)
                {
                    SendIsDone(Main.GetRString(Resource.String.Error_ServerError));
                    return;
                }

                if (hrm.Content == null)
                {
                    hrm.Dispose();
                    SendIsDone(Main.GetRString(Resource.String.Error_ServerError));
                    return;
                }

                // The body is read fully and the response is disposed before deserializing.
                byte[] hrmbyte = await hrm.Content.ReadAsByteArrayAsync();
                hrm.Dispose();

                var respcapsule = ProtobufSerializer.DeserializeProtobuf<HttpCapsule>(hrmbyte);

                if (respcapsule.Type == "OK")
                {
                    // Only an "OK" reply carries the registration response. It supplies the
                    // profile name from the license plate, the ids, the host and the company
                    // identifier.
                    var response = ProtobufSerializer.DeserializeProtobuf<GccObjects.Net.CustomersCluster.GM_MobileCustomerCluster.App_BelraRioFb_UserRegistration_Response>(respcapsule.Body);

                    // The login and password come from the entered values. The logging and GPS
                    // interval settings are fixed values here.
                    UserProfile defprofile = new UserProfile()
                    {
                        ProfileName = response.LicensePlate,
                        TroId = response.TroId,
                        YadroServerHttpString = response.Host,
                        Login = Main.UserRegistration.Email,
                        Password = Main.UserRegistration.Password,
                        LogIntervalWithBearing = 5,
                        LogBearing = 10,
                        LogIntervalStraight = 300,
                        GpsAcquireEveryNSec = 3,
                        TroSecondId = response.TroSecondId,
                        FirmenIdentificator = response.FirmenIdentificator
                    };

                    try
                    {
                        using (DBreeze.Transactions.Transaction tran = Main.SERVICE.DBengineConfiguration.GetTransaction())
                        {

                            // Declaring both tables lets one transaction write the profile to "u"
                            // and the default copy to "c", then commit them together.
                            tran.SynchronizeTables("u", "c");

                            if (defprofile.ProfileId == 0)
                            {
                                // The new id is one above the largest key in "u". An empty table
                                // gives 1, and a largest key of 7 gives 8.
                                DBreeze.DataTypes.Row<uint, byte[]> row = tran.Max<uint, byte[]>("u");
                                if (row.Exists)
                                    defprofile.ProfileId = row.Key + 1;
                                else
                                    defprofile.ProfileId = 1;
                            }

                            byte[] profileBytes = ProtobufSerializer.SerializeProtobuf(defprofile);

                            tran.Insert<uint, byte[]>("u", defprofile.ProfileId, profileBytes);
                            // The same serialized profile is saved under the fixed key
                            // "DefaultUserProfile".
                            tran.Insert<string, byte[]>("c", "DefaultUserProfile", profileBytes);
                            tran.Commit();
                        }

                    }
                    catch (Exception)
                    {
                        // If storing fails, the user sees a write-profile error and the service
                        // profile is left unchanged.
                        SendIsDone(Main.GetRString(Resource.String.New_Customer_Error_Write_Profile));
                        return;
                    }

                    // The service switches to the new profile only after the commit has succeeded.
                    Main.SERVICE.ChangeProfile(defprofile);
                    SendIsDone(string.Empty);
                    return;
                }

                // Each known error Type maps to a message about the field at fault. Any other Type
                // is reported as a server error.
                switch (respcapsule.Type)
                {
                    case "ERROR-SuppliedFirmenIdentificatorIsWrong":
                        SendIsDone(Main.GetRString(Resource.String.New_Customer_Error_CompanyBindingID_Not_Active));
                        break;

                    case "ERROR-TroLicensePlateAlreadyInTheSystem":
                        SendIsDone(Main.GetRString(Resource.String.New_Customer_Error_LicensePlate));
                        break;

                    case "ERROR-LoginAlreadyExists":
                        SendIsDone(Main.GetRString(Resource.String.New_Customer_Error_Email));
                        break;


                    default:
                        SendIsDone(Main.GetRString(Resource.String.Error_ServerError));
                        break;
                }
            }
            catch (Exception)
            {
                SendIsDone(Main.GetRString(Resource.String.Error_ServerError));
            }
        }
        /// <summary>
        /// Returns false without navigating while a request is pending. Otherwise it goes back to
        /// the customer-registration layout and returns true.
        /// </summary>
        public override bool OnBackKeyPressed()
        {
            // In the process of sending data to the server
            if (InSending) { return false; }

            Main.ActivateLayout(typeof(ActivityLayout_CustomerRegistration));
            return true;
        }

    }
}

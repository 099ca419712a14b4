/*
 * Signs in an existing customer, or asks the server to start password recovery, using the e-mail
 * kept in the shared Main.UserRegistration. Activate builds the screen and wires both handlers.
 * Each handler validates input, checks the connection, disables btConnect and sets InSending, then
 * starts an async request. RecoveryPassword and Send post a protobuf HttpCapsule whose Type picks
 * the server operation, map the reply Type to a message, and end in a matching Done method that
 * re-enables the button on the UI thread. A successful sign-in is stored as a new local profile
 * and as the default profile in one DBreeze transaction before switching to the workflow layout.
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
    using GccObjects.Net.CommonObjects.Technical;
    using RensaRel.Serialization;
    using static _M;

    public class ActivityLayout_ExistingCustomer : ActivityLayout
    {
        private TextView btConnect;
        /// <summary>
        /// True from the moment a request starts until its Done method runs on the UI thread.
        /// OnBackKeyPressed refuses to leave the screen while it is set.
        /// </summary>
        private bool InSending;
        private TextView tvForgottenPassword;
        /// <summary>
        /// Created on first use by either request, then reused for later requests from this layout
        /// instance.
        /// </summary>
        private YadroHttpClient httpClient;

        public override void Dispose()
        {
            base.Dispose();
        }
        public override void Activate()
        {
            base.Activate();

            // Each activation inflates a fresh layout, so the views and click handlers below are
            // bound again to new widgets.
            Main.Activity.SetContentView(Resource.Layout.activity_customer_existinguser);

            tvForgottenPassword = Main.Activity.FindViewById<TextView>(Resource.Id.tvForgottenPassword);
            tvForgottenPassword.Click += this.tvForgottenPassword_Click;

            btConnect = Main.Activity.FindViewById<TextView>(Resource.Id.btConnect);
            btConnect.Click += btConnect_Click;

            // Resets the sending state and the button so the screen starts ready for input.
            InSending = false;
            btConnect.Enabled = true;


            // Prefills the e-mail from the shared registration object. The new-customer screen
            // also writes this object, so an address typed there appears here.
            Main.Activity.FindViewById<EditText>(Resource.Id.etEmail).Text = Main.UserRegistration.Email;
            Main.Activity.FindViewById<EditText>(Resource.Id.etEmail).RequestFocus();

        }

        /// <summary>
        /// Starts password recovery for the typed e-mail. An empty or invalid address, or an
        /// offline service, stops before any request and leaves the button enabled.
        /// </summary>
        private void tvForgottenPassword_Click(object sender, EventArgs e)
        {

            Main.Activity.CloseKeyboard();

            if ((Main.Activity.FindViewById<EditText>(Resource.Id.etEmail).Text == string.Empty) || (!Main.IsValidEmail(Main.Activity.FindViewById<EditText>(Resource.Id.etEmail).Text)))
            {
                Toast.MakeText(Main, Main.Resources.GetString(Resource.String.New_Customer_Not_Valid_Email), ToastLength.Short).Show();
                Main.Activity.FindViewById<EditText>(Resource.Id.etEmail).RequestFocus();
                return;
            }


            if (!Main.SERVICE.IsOnline())
            {
                Main.ToastLong(Main.GetRString(Resource.String.New_Customer_Not_Exist_Online_Connection));
                return;
            }

            // btConnect is disabled during recovery, and RecoveryPasswordSendIsDone re-enables it.
            btConnect.Enabled = false;
            InSending = true;

            RecoveryPassword();
        }
        /// <summary>
        /// Declared async void, so the click handler returns at the first await. Every path,
        /// including exceptions, ends in RecoveryPasswordSendIsDone, so the button is re-enabled.
        /// </summary>
        private async void RecoveryPassword()
        {
            try
            {
                if (httpClient == null) { httpClient = new YadroHttpClient(Main.CSRV(), "", ""); };

                // The AuthorisedRequest wraps the HttpRequestMessage. A null HttpRequest is
                // treated as a server error, and nothing is sent.
                YadroHttpClient.AuthorisedRequest req = await httpClient.GetRequest(HttpMethod.Post, "/modules.post.GM_MobileCustomerCluster/gccfbloggerapp");
                if (req.HttpRequest == null)
                {
                    RecoveryPasswordSendIsDone(Main.GetRString(Resource.String.Error_ServerError));
                    return;
                }

                // The body is only the e-mail text as UTF-8 bytes, wrapped in a capsule whose Type
                // names the recovery operation.
                var capsule = new HttpCapsule() { Type = "App_BelraRioFb_UserRegistration_PasswordRecovery", Body = System.Text.Encoding.UTF8.GetBytes(Main.Activity.FindViewById<EditText>(Resource.Id.etEmail).Text) };

                req.HttpRequest.Content = new ByteArrayContent(ProtobufSerializer.SerializeProtobuf(capsule));

                HttpResponseMessage hrm = await httpClient.SendAsync(req.HttpRequest);

                // The request message is disposed as soon as the response arrives, before the
                // response is inspected.
                req.HttpRequest.Dispose();

                if (hrm == null)
                {
                    RecoveryPasswordSendIsDone(Main.GetRString(Resource.String.Error_ServerError));
                    return;
                }

                if (hrm.Content == null)
                {
                    hrm.Dispose();
                    RecoveryPasswordSendIsDone(Main.GetRString(Resource.String.Error_ServerError));
                    return;
                }


                // The whole body is read into memory and the response is disposed before
                // deserializing, so later steps only use hrmbyte.
                byte[] hrmbyte = await hrm.Content.ReadAsByteArrayAsync();
                hrm.Dispose();

                var respcapsule = ProtobufSerializer.DeserializeProtobuf<HttpCapsule>(hrmbyte);

                // The reply Type decides the outcome. An unknown login gets its own message. "OK"
                // passes an empty string, which RecoveryPasswordSendIsDone treats as success. Any
                // other Type is reported as a generic server error.
                switch (respcapsule.Type)
                {
                    case "ERROR-WrongLogin":

                        RecoveryPasswordSendIsDone(Main.GetRString(Resource.String.Exist_Customer_Error_Email));
                        break;
                    
                    case "OK":
                        RecoveryPasswordSendIsDone(string.Empty);
                        break;

                    default:
                        RecoveryPasswordSendIsDone(Main.GetRString(Resource.String.Error_ServerError));
                        break;
                }
            }
            catch (Exception)
            {
                RecoveryPasswordSendIsDone(Main.GetRString(Resource.String.Error_ServerError));
            }
        }
        /// <summary>
        /// Widget changes must run on the Android UI thread, so the button reset and the dialog are
        /// posted there. An empty error shows the recovery-in-process message instead of an error.
        /// </summary>
        private void RecoveryPasswordSendIsDone(string error)
        {
            try
            {
                Main.Activity.RunOnUiThread(() =>
                {
                    btConnect.Enabled = true;
                    InSending = false;
                    btConnect.RequestFocus();

                    if (error != string.Empty)
                    {
                        new AlertDialog.Builder(Main.Activity)
                             .SetNeutralButton(Main.GetRString(Resource.String.OK), delegate { return; }).SetMessage(error).Show();
                        return;
                    }

                    new AlertDialog.Builder(Main.Activity)
                         .SetNeutralButton(Main.GetRString(Resource.String.OK), delegate { return; }).SetMessage(Resource.String.ED_Start_ForgottenPassword_Request_Is_In_Process).Show();
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Signs in an existing customer. The e-mail and the password are validated and copied into
        /// Main.UserRegistration in that order, so a rejected password still leaves the new e-mail
        /// stored.
        /// </summary>
        private void btConnect_Click(object sender, EventArgs e)
        {
            try
            {
                Main.Activity.CloseKeyboard();


                if ((Main.Activity.FindViewById<EditText>(Resource.Id.etEmail).Text == string.Empty) || (!Main.IsValidEmail(Main.Activity.FindViewById<EditText>(Resource.Id.etEmail).Text)))
                {
                    Toast.MakeText(Main, Main.Resources.GetString(Resource.String.New_Customer_Not_Valid_Email), ToastLength.Short).Show();
                    Main.Activity.FindViewById<EditText>(Resource.Id.etEmail).RequestFocus();
                    return;
                }
                Main.UserRegistration.Email = Main.Activity.FindViewById<EditText>(Resource.Id.etEmail).Text;

                if ((Main.Activity.FindViewById<EditText>(Resource.Id.etUserPassword1).Text == string.Empty) || 
                    ((Main.Activity.FindViewById<EditText>(Resource.Id.etUserPassword1).Text != "1") && 
                    (Main.Activity.FindViewById<EditText>(Resource.Id.etUserPassword1).Text.Length < 5)))
                {
                    Toast.MakeText(Main, Main.Resources.GetString(Resource.String.New_Customer_Not_Valid_Password), ToastLength.Short).Show();
                    Main.Activity.FindViewById<EditText>(Resource.Id.etUserPassword1).RequestFocus();
                    return;
                }
                // The password is saved before Check_Wrong_Credenials_Case because that method
                // passes it to the stored profile.
                Main.UserRegistration.Password = Main.Activity.FindViewById<EditText>(Resource.Id.etUserPassword1).Text;

                // When this returns true, the profile was updated locally and the workflow layout
                // is already active, so no registration request is sent.
                if (Check_Wrong_Credenials_Case())
                {
                    Main.ToastLong("Check_Wrong_Credenials_Case");
                    return;
                }



                if (!Main.SERVICE.IsOnline())
                {
                    Main.ToastLong(Main.GetRString(Resource.String.New_Customer_Not_Exist_Online_Connection));
                    return;
                }

                // Send returns at its first await, so the button stays disabled and InSending
                // stays set until SendIsDone resets them.
                btConnect.Enabled = false;
                InSending = true;

                Send();
            }
            catch (Exception er)
            {
                Main.ToastLong(er.ToString());
            }
        }
        /// <summary>
        /// Returns true only when a local profile exists and the service flags wrong credentials.
        /// In that case it sets the entered password on that profile and switches to the workflow.
        /// Any exception returns false, so the normal sign-in continues.
        /// </summary>
        private bool Check_Wrong_Credenials_Case()
        {
            try
            {
                if (Main.SERVICE.UserProfile != null)
                {
                    if (Main.SERVICE.WrongCredentials == true)
                    {
                        Main.SERVICE.SetNewPasswordForTheProfile(Main.UserRegistration.Password);
                        Main.ActivateLayout(typeof(ActivityLayout_WorkFlow));
                        return true;
                    }
                }

            }
            catch (Exception)
            {
            }

            return false;
        }
        /// <summary>
        /// Runs on the UI thread. An empty error means the profile was saved, and the workflow
        /// layout is activated. Otherwise an alert shows the message and the user stays on this
        /// screen.
        /// </summary>
        private void SendIsDone(string error)
        {
            Main.Activity.RunOnUiThread(() =>
            {
                btConnect.Enabled = true;
                InSending = false;
                btConnect.RequestFocus();

                if (error != string.Empty)
                {
                    new AlertDialog.Builder(Main.Activity)
                         .SetNeutralButton(Main.GetRString(Resource.String.OK), delegate { return; }).SetMessage(error).Show();
                    return;
                }

                Main.ActivateLayout(typeof(ActivityLayout_WorkFlow));
            });
        }
        /// <summary>
        /// Declared async void like RecoveryPassword. Every exit path calls SendIsDone, which
        /// re-enables btConnect.
        /// </summary>
        private async void Send()
        {
            try
            {
                Main.ToastLong(Main.GetRString(Resource.String.Exist_Customer_Registration_Started));

                if (httpClient == null) { httpClient = new YadroHttpClient(Main.CSRV(), "", ""); };

                YadroHttpClient.AuthorisedRequest req = await httpClient.GetRequest(HttpMethod.Post, "/modules.post.GM_MobileCustomerCluster/registration");
                if (req.HttpRequest == null)
                {
                    SendIsDone(Main.GetRString(Resource.String.Error_ServerError));
                    return;
                }

                // The body is the whole serialized Main.UserRegistration. The capsule Type selects
                // the existing-user operation on the shared registration endpoint.
                var capsule = new HttpCapsule() { Type = "App_BelraRioFb_UserRegistration_Existing", Body = ProtobufSerializer.SerializeProtobuf(Main.UserRegistration) };

                req.HttpRequest.Content = new ByteArrayContent(ProtobufSerializer.SerializeProtobuf(capsule));

                HttpResponseMessage hrm = await httpClient.SendAsync(req.HttpRequest);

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

                byte[] hrmbyte = await hrm.Content.ReadAsByteArrayAsync();
                hrm.Dispose();

                var respcapsule = ProtobufSerializer.DeserializeProtobuf<HttpCapsule>(hrmbyte);

                // Only an "OK" reply carries a registration response in its body. Other Types are
                // mapped to messages below.
                if (respcapsule.Type == "OK")
                {
                    var response = ProtobufSerializer.DeserializeProtobuf<GccObjects.Net.CustomersCluster.GM_MobileCustomerCluster.App_BelraRioFb_UserRegistration_Response>(respcapsule.Body);

                    // The profile combines values assigned by the server (name from the license
                    // plate, ids, host) with the entered login and password and with fixed logging
                    // and GPS settings.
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

                            // Both tables are declared before writing, so the transaction can
                            // write to "u" and "c" together and commit them as one.
                            tran.SynchronizeTables("u", "c");

                            // A new profile gets the next id after the largest key in "u". With
                            // keys 1 to 3 it gets 4, and with an empty table it gets 1.
                            if (defprofile.ProfileId == 0)
                            {
                                DBreeze.DataTypes.Row<uint, byte[]> row = tran.Max<uint, byte[]>("u");
                                if (row.Exists)
                                    defprofile.ProfileId = row.Key + 1;
                                else
                                    defprofile.ProfileId = 1;
                            }

                            byte[] profileBytes = ProtobufSerializer.SerializeProtobuf(defprofile);

                            tran.Insert<uint, byte[]>("u", defprofile.ProfileId, profileBytes);
                            // The same bytes are written under the fixed key "DefaultUserProfile"
                            // in "c", so this profile also becomes the default one.
                            tran.Insert<string, byte[]>("c", "DefaultUserProfile", profileBytes);
                            tran.Commit();
                        }

                    }
                    catch (Exception)
                    {
                        // A storage failure gets its own message. ChangeProfile is not called, so
                        // the service keeps its current profile.
                        SendIsDone(Main.GetRString(Resource.String.New_Customer_Error_Write_Profile));
                        return;
                    }

                    // The service switches profiles only after the commit has succeeded.
                    Main.SERVICE.ChangeProfile(defprofile);
                    SendIsDone(string.Empty);
                    return;
                }

                switch (respcapsule.Type)
                {
                    case "ERROR-WrongLogin":
                        SendIsDone(Main.GetRString(Resource.String.Exist_Customer_Error_Email));
                        break;

                    case "ERROR-WrongPassword":
                        SendIsDone(Main.GetRString(Resource.String.Exist_Customer_Error_Wrong_Password));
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
        /// While a request is pending, it returns false without leaving. Otherwise it goes back to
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

/*
 * Lets the user enter a new password and passes it to the service for the current profile. The
 * click handler requires at least five characters. It sets the password only when a profile
 * exists, then returns to the workflow layout in both cases. The back key leads to the settings
 * layout instead.
 */
using System;
using Android.Widget;

namespace GpsFenriRia
{
    /// <summary>
    /// Applicaton workflow -> Password reset: Show password reset layout and handle user interchanges
    /// </summary>
    public class ActivityLayout_PasswordReset : ActivityLayout
    {
        private TextView btConnect;
        /// <summary>
        /// Read by the back key handler. While true, back returns false without changing the
        /// layout.
        /// </summary>
        private bool InSending;

        /// <summary>
        /// Destructor
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }        
        public override void Activate()
        {
            base.Activate();
            _M.Main.Activity.SetContentView(Resource.Layout.ActivityLayout_PasswordReset);
            btConnect = _M.Main.Activity.FindViewById<TextView>(Resource.Id.btConnectMain);
            btConnect.Click += btConnect_Click;

            _M.Main.Activity.FindViewById<EditText>(Resource.Id.et_PasswordReset).RequestFocus();            
        }        
        
        private void btConnect_Click(object sender, EventArgs e)
        {
            try
            {
                _M.Main.Activity.CloseKeyboard();
                // The length test already covers the empty case: 0 to 4 characters are rejected
                // and 5 or more pass. The field is looked up again on each access instead of being
                // cached.
                if (_M.Main.Activity.FindViewById<EditText>(Resource.Id.et_PasswordReset).Text == String.Empty ||
                    _M.Main.Activity.FindViewById<EditText>(Resource.Id.et_PasswordReset).Text.Length < 5)
                {
                    Toast.MakeText(_M.Main, _M.Main.Resources.GetString(Resource.String.str_Error_WrongPasswordLength), ToastLength.Short).Show();
                    _M.Main.Activity.FindViewById<EditText>(Resource.Id.et_PasswordReset).RequestFocus();
                    return;
                }
              
                // Without a profile the password is not set and no message appears, yet navigation
                // still goes on.
                if (_M.Main.SERVICE.UserProfile != null)
                {
                    _M.Main.SERVICE.SetNewPasswordForTheProfile(_M.Main.Activity.FindViewById<EditText>(Resource.Id.et_PasswordReset).Text);
                }
         
                _M.Main.ActivateLayout(typeof(ActivityLayout_WorkFlow));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Unlike the other forms, back leads to the settings layout, the screen this form is
        /// opened from.
        /// </summary>
        public override bool OnBackKeyPressed()
        {
            if (InSending)
            {
                return false;
            }
            // Jump back to the settings layout
            _M.Main.ActivateLayout(typeof(ActivityLayout_Settings_WorkFlow));
            return true;
        }
    }
}

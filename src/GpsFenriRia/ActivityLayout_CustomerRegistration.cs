/*
 * Lets the user pick between registering as a new customer or signing in as an existing one.
 * Activate inflates the layout and wires both buttons. Each button hands the matching layout type
 * to Main.ActivateLayout. Back ends the app rather than returning to an earlier screen.
 */
using System;
using Android.Widget;

namespace GpsFenriRia
{
    /// <summary>
    /// Registration choice: new customer or existing customer. Back exits the app.
    /// </summary>
    public class ActivityLayout_CustomerRegistration : ActivityLayout
    {
        public override void Activate()
        {
            base.Activate();
            _M.Main.Activity.SetContentView(Resource.Layout.Layout_Registration);

            _M.Main.Activity.FindViewById<TextView>(Resource.Id.btNewCustomer).Click += btNewCustomer_Click;
            _M.Main.Activity.FindViewById<TextView>(Resource.Id.btExistingCustomer).Click += btExistingCustomer_Click;
        }

        private void btNewCustomer_Click(object sender, EventArgs e)
        {
            _M.Main.ActivateLayout(typeof(ActivityLayout_NewCustomer));
        }

        private void btExistingCustomer_Click(object sender, EventArgs e)
        {
            _M.Main.ActivateLayout(typeof(ActivityLayout_ExistingCustomer));
        }

        public override bool OnBackKeyPressed()
        {
            // Returning true tells the caller the back key was handled by exiting.
            _M.Main.Activity.Exit();
            return true;
        }
    }
}

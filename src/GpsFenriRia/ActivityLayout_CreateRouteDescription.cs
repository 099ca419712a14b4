/*
 * Shows one text field for a route description and saves its text as a serialized route
 * description event. Activate binds the save button and focuses the field. The click handler
 * rejects text that is empty or only whitespace, then passes the protobuf bytes to the service. It
 * returns to the workflow layout only when the save reports success.
 */
using System;
using Android.Widget;
using GM_PersonalDevice;
using RensaRel.Serialization;
using DBreeze.Transactions;
using GccObjects.Net;
using DBreeze.DataTypes;

namespace GpsFenriRia
{
    /// <summary>
    /// Applicaton workflow -> Create route description: Show create route description layout and handle user interchanges
    /// </summary>
    public class ActivityLayout_CreateRouteDescription : ActivityLayout
    {
        public const int VOICE_RECOGNITION_REQUEST_CODE = 1234984468;
        private TextView btSave;        
        private EditText et_SetDescription_Description;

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
            _M.Main.Activity.SetContentView(Resource.Layout.ActivityLayout_CreateRouteDescription);
            btSave = _M.Main.Activity.FindViewById<TextView>(Resource.Id.get_set_llma_save);
            btSave.Click += btSave_Click;
            et_SetDescription_Description = _M.Main.Activity.FindViewById<EditText>(Resource.Id.et_SetDescription_Description);
            et_SetDescription_Description.RequestFocus();
        }
        
        /// <summary>
        /// Validate the form values and save the route description
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btSave_Click(object sender, EventArgs e)
        {
            try
            {
                _M.Main.Activity.CloseKeyboard();

                // Check description
                string routeDescription = et_SetDescription_Description.Text;
                // The trim is used only for this check. The untrimmed text is what gets saved, so
                // leading and trailing spaces are kept.
                if (routeDescription.Trim() == String.Empty)
                {
                    // The field is looked up again instead of using the stored reference, and it
                    // takes focus so the user can type at once.
                    Toast.MakeText(_M.Main, _M.Main.Resources.GetString(Resource.String.str_Error_RouteDescriptionIsEmpty), ToastLength.Short).Show();
                    _M.Main.Activity.FindViewById<EditText>(Resource.Id.et_SetDescription_Description).RequestFocus();
                    return;
                }

                // A false result shows the error toast and keeps the user on the form with the
                // text intact; exceptions are swallowed without a message.
                if (_M.Main.SERVICE.SaveEvent("GM_PersonalDevice.Event.RouteDescription",
                    RensaRel.Serialization.ProtobufSerializer.SerializeProtobuf(new GM_PersonalDevice.Event_RouteDescription() { 
                        Text=routeDescription })) == true)
                {
                    _M.Main.ToastLong(_M.Main.Resources.GetString(Resource.String.str_CreateRouteDescription_Success));
                    _M.Main.ActivateLayout(typeof(ActivityLayout_WorkFlow));
                }
                else
                {
                    _M.Main.ToastLong(_M.Main.Resources.GetString(Resource.String.str_CreateRouteDescription_Error));
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Back always returns to the workflow layout and drops any typed description.
        /// </summary>
        public override bool OnBackKeyPressed()
        {
            // Jump back to the main call layout
            _M.Main.ActivateLayout(typeof(ActivityLayout_WorkFlow));
            return true;
        }
    }
}

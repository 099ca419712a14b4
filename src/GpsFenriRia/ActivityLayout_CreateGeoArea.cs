/*
 * Shows the form for creating a geo area at the device's current position and sends the new area
 * to the service as a serialized event. Activate binds the views and starts a background
 * reverse-geocode of the current location. That lookup runs only when the service reports online
 * and keeps the first result. It then returns to the UI thread to call FormAddressLine.
 * FormAddressLine also runs after every change to the name, so the address box is rebuilt from the
 * current name plus the cached address. Saving checks both fields, builds a GccGeoArea with one
 * rectangle around the current location, and returns to the workflow layout on success.
 */
using System;
using Android.Widget;
using Android.Locations;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Text;
using GccObjects.Net.GeoAreasManagement;

namespace GpsFenriRia
{
    /// <summary>
    /// Applicaton workflow -> Create GeoArea: Show create geoarea layout and handle user interchanges
    /// </summary>
    public class ActivityLayout_CreateGeoArea : ActivityLayout
    {
        private TextView btSaveGeoArea;
        /// <summary>
        /// Result of the reverse geocode. It stays null when offline, when the lookup throws, or
        /// when it returns nothing, and the address lines are then left out of the generated text.
        /// </summary>
        private Address address;
        private EditText etGaName;
        /// <summary>
        /// Receives the generated text. The user may edit it before saving, but each name change
        /// overwrites it.
        /// </summary>
        private EditText etGaAddress;
        
        /// <summary>
        /// Destructor
        /// </summary>
        public override void Dispose  ()
        {
            base.Dispose();
        }        
        public override void Activate()
        {
            base.Activate();
            _M.Main.Activity.SetContentView(Resource.Layout.ActivityLayout_CreateGeoArea);            
            btSaveGeoArea = _M.Main.Activity.FindViewById<TextView>(Resource.Id.btSaveGeoArea);
            btSaveGeoArea.Click += btSaveGeoArea_Click;
            etGaAddress = _M.Main.Activity.FindViewById<EditText>(Resource.Id.etGA_CreateGeoArea_Address);
            etGaName = _M.Main.Activity.FindViewById<EditText>(Resource.Id.etGA_CreateGeoArea_Name);
            etGaName.AfterTextChanged += etGaName_AfterTextChanged;
            etGaName.RequestFocus();

            // Cleared on each activation so an address from an earlier visit is not shown before
            // the new lookup ends.
            address = null;

            // Geocoding is a blocking call, so it runs off the UI thread. Any exception is
            // swallowed, and the form then gets a name-only text.
            Task.Run(() =>
            {
                try {

                    if (_M.Main.SERVICE.IsOnline()==true)  {

                        // Asks for at most two results for the service's current latitude and
                        // longitude; only the first is kept.
                        IList<global::Android.Locations.Address> addresses = _M.Main.Geocoder.GetFromLocation(_M.Main.SERVICE.IndependentLocation.Lat, _M.Main.SERVICE.IndependentLocation.Lon, 2);

                        if (addresses != null)
                        {
                            // Takes the first element and stops. An empty list leaves address
                            // null.
                            foreach (Address ad1 in addresses)
                            {
                                address = ad1;
                                break;
                            }
                        }                        
                    }
                }
                catch (Exception) { }

                // Views may only be changed on the UI thread, so the text is built there once the
                // lookup has ended, whether or not it found an address.
                _M.Main.Activity.RunOnUiThread(() =>
                {
                    FormAddressLine();
                });
            });
        }


        private void etGaName_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            FormAddressLine();
        }

        /// <summary>
        /// Create automatically a address string depends on GPS location
        /// </summary>
        private void FormAddressLine  ()
        {
            // Builds up to three lines: the name if it is not empty, then street and house number,
            // then country code, postal code and locality. For example, name Depot with Main St,
            // 5, DE, 12345 and Town gives "Depot\r\nMain St 5\r\nDE 12345 - Town". Null address
            // parts format as empty text.
            try
            {
                StringBuilder sb = new StringBuilder();
                // Name
                string name = etGaName.Text;
                if (name != string.Empty)
                {
                    sb.Append(name);
                    sb.Append("\r\n");
                }

                if (address != null)
                {
                    // Address Line 1: Street, StreetNo
                    string address1 = string.Format("{0} {1}", address.Thoroughfare, address.SubThoroughfare);
                    sb.Append(address1);
                    sb.Append("\r\n");

                    // Address Line 2: Country, PLZ, City
                    string address2 = string.Format("{0} {1} - {2}", address.CountryCode, address.PostalCode, address.Locality);
                    sb.Append(address2);
                }

                // When there is neither a name nor an address, the field keeps its current text
                // rather than being cleared.
                if (sb.Length > 0)
                {
                    etGaAddress.Text = sb.ToString();                    
                }
            }
            catch (Exception) {}
        }

        /// <summary>
        /// Save a created geoarea
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btSaveGeoArea_Click(object sender, EventArgs e)
        {
            // Any exception, including one from serialization or saving, is swallowed, so the user
            // stays on the form without a message.
            try
            {
                _M.Main.Activity.CloseKeyboard();

                // Check name
                if (etGaName.Text == string.Empty)
                {
                    _M.Main.ToastLong(_M.Main.Resources.GetString(Resource.String.str_Error_GeoareaNameEmpty));
                    etGaName.RequestFocus();
                    return;
                }

                // Check address
                if (etGaAddress.Text == string.Empty)
                {
                    _M.Main.ToastLong(_M.Main.Resources.GetString(Resource.String.str_Error_GeoAreaAddressEmpty));
                    etGaAddress.RequestFocus();
                    return;
                }

                // Type used when no radio button is checked. Each checked option picks its own
                // numeric value, which is stored in RoutePointType.
                int routePointType = 32;
                if (_M.Main.Activity.FindViewById<RadioButton>(Resource.Id.rbGA_CreateGeoArea_GeschäftlichGa).Checked)
                {
                    routePointType = 16384;
                }
                else if (_M.Main.Activity.FindViewById<RadioButton>(Resource.Id.rbGA_CreateGeoArea_PrivatGa).Checked)
                {
                    routePointType = 64;
                }
                else if (_M.Main.Activity.FindViewById<RadioButton>(Resource.Id.rbGA_CreateGeoArea_Both).Checked)
                {
                    routePointType = 16;
                }
                else
                {
                    routePointType = 32;
                }

                // The area is private to this user (not company level) and is marked for use in
                // route editor bindings.
                GccGeoArea createGeoArea = new GccGeoArea();
                createGeoArea.Name = etGaName.Text;                
                createGeoArea.IsUsedInRouteEditorBindings = true;
                createGeoArea.IsCompanyLevelArea = false;
                createGeoArea.Address = etGaAddress.Text;
                createGeoArea.Description = _M.Main.Activity.FindViewById<EditText>(Resource.Id.etGA_CreateGeoArea_Description).Text;
                createGeoArea.RoutePointType = routePointType;

                // X is longitude and Y is latitude. The rectangle reaches 0.0027 degrees either
                // side in X and 0.0015 in Y. For example, centre lon 10.0, lat 50.0 gives top-left
                // (9.9973, 50.0015) and bottom-right (10.0027, 49.9985).
                double xCenterPoint = _M.Main.SERVICE.IndependentLocation.Lon;
                double yCenterPoint = _M.Main.SERVICE.IndependentLocation.Lat;
                double xEdge = xCenterPoint - 0.0027;
                double yEdge = yCenterPoint + 0.0015;
                GccGeoAreaZone zone = new GccGeoAreaZone();
                zone.ZoneType = GccGeoAreaZoneType.Rectangle;
                zone.TopLeftX = xEdge;
                zone.TopLeftY = yEdge;
                zone.BottomRightX = xCenterPoint+ 0.0027;
                zone.BottomRightY =yCenterPoint- 0.0015;
                createGeoArea.GeoAreaZones.Add(zone);

                // The protobuf bytes are handed to the service under this event name. Only a true
                // result leaves the form; false shows the error toast and keeps the input.
                if (_M.Main.SERVICE.SaveEvent("GM_PersonalDevice.Event.CreateGeoArea", 
                    RensaRel.Serialization.ProtobufSerializer.SerializeProtobuf(createGeoArea)) == true)
                {
                    _M.Main.ToastLong(_M.Main.Resources.GetString(Resource.String.str_SaveCreateGeoArea_Success));
                    _M.Main.ActivateLayout(typeof(ActivityLayout_WorkFlow));                                     
                }
                else
                {
                    _M.Main.ToastLong(_M.Main.Resources.GetString(Resource.String.str_SaveCreateGeoArea_Error));
                }
            }
            catch (Exception) {}
        }

        /// <summary>
        /// Back always returns to the workflow layout and discards the form's input.
        /// </summary>
        public override bool OnBackKeyPressed()
        {
            // Jump back to the main call layout
            _M.Main.ActivateLayout(typeof(ActivityLayout_WorkFlow));
            return true;
        }
    }
}

using Android.Widget;

namespace GpsFenriRia
{
    /// <summary>
    /// Start screen, shown while the service is being bound. Once bound it opens the workflow when
    /// the service holds a profile, else the registration choice.
    /// </summary>
    public class ActivityLayout_SplashScreen : ActivityLayout
    {
        public override void Activate()
        {
            base.Activate();
            _M.Main.Activity.SetContentView(Resource.Layout.Layout_StartScreen);
        }

        public void ServiceIsBound()
        {
            if (_M.Main.SERVICE != null && _M.Main.SERVICE.UserProfile != null)
                _M.Main.ActivateLayout(typeof(ActivityLayout_WorkFlow));
            else
                _M.Main.ActivateLayout(typeof(ActivityLayout_CustomerRegistration));
        }
    }
}

using Android.App;
using Android.Content;

namespace GpsFenriRia
{
    /// <summary>
    /// Base of every screen. MyApplication.ActivateLayout creates each screen once and calls
    /// Activate when it becomes the current one and DeActivate when it is left or paused.
    /// </summary>
    public class ActivityLayout
    {
        public virtual void Activate()
        {
        }

        public virtual void DeActivate()
        {
        }

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Result of an activity that the screen started with request code
        /// ActivityLayout_CreateRouteDescription.VOICE_RECOGNITION_REQUEST_CODE.
        /// </summary>
        public virtual void OnExternalActivityResult(Result resultCode, Intent data)
        {
        }

        /// <summary>
        /// Returns true when the back key was handled by the screen.
        /// </summary>
        public virtual bool OnBackKeyPressed()
        {
            return false;
        }
    }
}

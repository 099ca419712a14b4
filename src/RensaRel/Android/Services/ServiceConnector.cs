using System;
using global::Android.Content;
using global::Android.OS;

namespace RensaRel.Android.Services
{
    /// <summary>
    /// Connection for BindService: keeps the binder of the connected service in RemoteService and
    /// calls the callback given to the constructor once the service is connected.
    /// </summary>
    public class ServiceConnector<T> : Java.Lang.Object, IServiceConnection where T : class, IBinder
    {
        private readonly Action onServiceConnected;

        public bool isBound = false;
        public T RemoteService = null;

        public ServiceConnector(Action onServiceConnected)
        {
            this.onServiceConnected = onServiceConnected;
        }

        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            RemoteService = service as T;
            isBound = RemoteService != null;
            if (isBound && onServiceConnected != null)
                onServiceConnected();
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            isBound = false;
        }
    }
}

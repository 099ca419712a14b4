namespace RensaRel.Android.Services
{
    /// <summary>
    /// Binder handed out by a local service's OnBind, so the bound client reaches the service
    /// object itself.
    /// </summary>
    public class ServiceBinder<T> : global::Android.OS.Binder where T : global::Android.App.Service
    {
        public T Service { get; private set; }

        public ServiceBinder(T service)
        {
            Service = service;
        }
    }
}

/// <summary>
/// Static holder of the application: MyApplication.OnCreate sets Main, and every screen and the
/// service reach the application through it.
/// </summary>
public static class _M
{
    public static GpsFenriRia.MyApplication Main = null;
}

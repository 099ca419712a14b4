// Job tests run the device and the server as processes of their own; a few at a time on two cores.
[assembly: Xunit.CollectionBehavior(MaxParallelThreads = 2)]

namespace GpsFenriRia.Tests
{
    /// <summary>Tests that use the app's statics (_M.Main, the service's and the alarm's statics) in this process run one at a time.</summary>
    [Xunit.CollectionDefinition("AppStatics", DisableParallelization = true)]
    public class AppStaticsCollection
    {
    }
}

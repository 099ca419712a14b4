/*
 * Tests buying a subscription end to end. A first device process registers a customer and sees the
 * store refuse payment; then the same data folder is opened by the app loaded into a new
 * AssemblyLoadContext in this process, where the store is told to answer paid. That run pays once
 * while the server is up and stores two purchases while it is down, and a last device process on
 * the same folder must send both at start and leave the purchases table empty.
 */
using System.Reflection;
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using DBreeze;
using Xunit;

namespace GpsFenriRia.Tests
{
    // Purchases. The store answers paid only after this test's own call, so the paid run is
    // on a device in this process, with the app loaded afresh (its statics allow one start).
    [Collection("AppStatics")]
    public class PurchaseTests
    {
        /// <summary>Loads the app, the stand-in and their libraries from the test's output folder anew.</summary>
        sealed class FreshApp : AssemblyLoadContext
        {
            protected override Assembly Load(AssemblyName name)
            {
                // Any assembly found by name in the test's output folder loads into this context,
                // giving it its own copies with fresh statics; null leaves all others to the
                // default context.
                string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }

        [Fact]
        public void PaidPurchaseIsSentAndOneLeftFromAFailedSendGoesAtNextStart()
        {
            // The server is started with this product; its log lines are matched below.
            using var server = Server.Start("--product t_s_fb_abo2");
            string data;
            using (var device = Device.Start(server))
            {
                data = device.Data;
                device.RegisterNewCustomer("buy@example.com");
                device.Do("tap btSettings");
                device.Do("tap btSubscribeLogBook");
                // The store in the device process was never told to answer paid, so payment is
                // refused.
                device.WaitFor("^TOAST: Payment not accepted\\.$");
                device.Do("quit");
                Assert.True(device.WaitForExit());
            }

            var fresh = new FreshApp();
            Assembly android = fresh.LoadFromAssemblyName(new AssemblyName("Mono.Android"));
            Assembly app = fresh.LoadFromAssemblyName(new AssemblyName("GpsFenriRia"));
            // AnswerPaid is called on the fresh context's copy of the store, whose statics the
            // fresh app reads.
            android.GetType("StandIn.Device.TestStore").GetMethod("AnswerPaid").Invoke(null, null);
            string home = Environment.GetEnvironmentVariable("HOME");
            // The in-process app takes the server address from the environment; finally removes it
            // again.
            Environment.SetEnvironmentVariable("GCC_SERVER", server.Url);
            var output = new StringWriter();
            // dynamic is needed because this device type comes from the fresh context, not from
            // the assembly the test was compiled against.
            dynamic paid = Activator.CreateInstance(android.GetType("StandIn.Device.AndroidDevice"), app, data, output);
            try
            {
                paid.Start(false);
                paid.Execute("tap btSettings");
                server.WaitFor("^FBApp_GetActiveBilling -> t_s_fb_abo2$");
                paid.Execute("wait 1");
                paid.Execute("tap btSubscribeLogBook");
                server.WaitFor("^acceptPayment .* login=buy@example.com product=t_s_fb_abo2 .* -> OK$");
                paid.Execute("wait 1");
                paid.Execute("tap btSupportEmail");
                paid.Execute("wait 1");

                // Server down: both purchases stay stored.
                server.Dispose();
                paid.Execute("tap btSubscribeLogBook");
                paid.Execute("tap btSubscribeLogBook");
                paid.Execute("wait 1");
                paid.Execute("quit");
                // The process ends here on a phone, which closes the databases.
                object main = app.GetType("_M").GetField("Main").GetValue(null);
                object service = main.GetType().GetField("SERVICE").GetValue(main);
                // The service is reached through _M.Main.SERVICE by reflection in the fresh
                // context; OnDestroy closes its databases so the next process can open the folder.
                service.GetType().GetMethod("OnDestroy").Invoke(service, null);
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", home);
                Environment.SetEnvironmentVariable("GCC_SERVER", null);
            }
            string shown;
            // The device writes into output under its lock, so the text is read under it too.
            lock (output)
                shown = output.ToString();
            // Three accepted toasts: the paid purchase and the two stored while the server was
            // down.
            Assert.Equal(3, Regex.Matches(shown, "TOAST: Payment accepted\\.").Count);
            Assert.Matches("ACTIVITY: .*SENDTO .*TEXT=PID:t_s_fb_abo2\\s+TID:", shown);

            // The next start sends the two stored purchases at its first bind, and removes them.
            using var again = Server.Start();
            using (var device = Device.Start(again, data))
            {
                again.WaitFor("^acceptPayment .* -> OK$");
                again.WaitFor("^acceptPayment .* -> OK$");
                device.Do("wait 2");
                device.Do("quit");
                Assert.True(device.WaitForExit());
            }
            Assert.Equal(2, Regex.Matches(again.Output, "acceptPayment").Count);
            // After the last device has exited, its dbV1 database is opened directly to check that
            // the purchases table is empty.
            using var engine = new DBreezeEngine(Path.Combine(data, "dbV1"));
            using var tr = engine.GetTransaction();
            Assert.Equal(0ul, tr.Count("purchases"));
        }
    }
}

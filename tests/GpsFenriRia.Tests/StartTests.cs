/*
 * Starts the app on a simulated device, mostly without a server, and checks what the first start
 * does: the permission request, the registration screen and exit on back. It also checks that
 * granting permission creates the two data stores and is remembered in the data directory, and
 * that a boot start runs the service with no screen.
 */
using Xunit;

namespace GpsFenriRia.Tests
{
    // The app started on the device as the start command does.
    public class StartTests
    {
        [Fact]
        public void StartShowsRegistrationChoiceAndBackExits()
        {
            using var device = Device.Start(null);
            // The location permission is asked for before the service notification appears.
            device.WaitFor("^PERMISSIONS: .*ACCESS_FINE_LOCATION");
            device.WaitFor("^NOTIFICATION 64: ");
            string screen = device.Show();
            Assert.Contains("SCREEN Layout_Registration", screen);
            Assert.Contains("btNewCustomer", screen);
            Assert.Contains("btExistingCustomer", screen);

            device.Do("tap btNewCustomer");
            Assert.Contains("SCREEN activity_customer_newuser", device.Show());
            device.Do("back");
            device.Do("pause");
            // After pausing and resuming, the registration screen is still shown, not the
            // new-customer screen that was left with back.
            device.Do("resume");
            Assert.Contains("SCREEN Layout_Registration", device.Show());

            device.Send("back");
            device.WaitFor("^EXIT$");
            Assert.True(device.WaitForExit());
        }

        [Fact]
        public void GrantInitialisesServiceAndIsRemembered()
        {
            string data;
            using (var denied = Device.Start(null))
            {
                data = denied.Data;
                denied.WaitFor("^PERMISSIONS: ");
                denied.Do("deny");
                denied.Do("wait 1");
                // Denying leaves no V1 configuration store, where either a directory or a file
                // would count as created.
                Assert.False(Directory.Exists(Path.Combine(data, "V1")) || File.Exists(Path.Combine(data, "V1")));
                denied.Do("quit");
            }

            using (var device = Device.Start(null, data))
            {
                device.WaitFor("^PERMISSIONS: ");
                // dbV1 does not exist until permission is granted in this second start.
                Assert.False(File.Exists(Path.Combine(data, "dbV1")));
                device.Do("grant");
                device.Do("wait 1");
                Assert.True(Directory.Exists(Path.Combine(data, "dbV1")) || File.Exists(Path.Combine(data, "dbV1")));
                Assert.True(Directory.Exists(Path.Combine(data, "V1")) || File.Exists(Path.Combine(data, "V1")));
                device.Do("quit");
            }

            using (var again = Device.Start(null, data))
            {
                again.WaitFor("^NOTIFICATION 64: ");
                Assert.Contains("SCREEN Layout_Registration", again.Show());
                // The grant is kept in the data directory, so the third start does not ask again.
                Assert.DoesNotContain("PERMISSIONS:", again.Output);
            }
        }

        [Fact]
        public void BootStartsServiceWithoutScreen()
        {
            // With --boot the service starts and shows its notification but opens no screen.
            using var device = Device.Start(null, args: "--boot");
            device.WaitFor("^NOTIFICATION 64: ");
            device.Do("wait 1");
            Assert.DoesNotContain("SCREEN", device.Show());
        }
    }
}

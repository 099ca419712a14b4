// The start: runs the app on the stand-in device (StandIn.Device in stubs/Android) with one command a
// line from standard input: dotnet run --project stubs/Device -- [--data DIR] [--boot]
System.Environment.Exit(StandIn.Device.AndroidDevice.Run(typeof(GpsFenriRia.MyApplication).Assembly, args, System.Console.In, System.Console.Out));

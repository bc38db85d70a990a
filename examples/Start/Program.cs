// The start: does the host's part on the stand-in device. It installs My Stuff with the manifest's
// permissions granted (as adb install -g does), launches it, runs it until idle and prints the
// screen. The device's storage persists (see README), so a second start finds what the first stored.
using System;
using Android.StandIn;

Device.Output = Console.Out;
Console.WriteLine($"device folder: {Device.Folder}");
Device.Install(typeof(MyStuff.Contact).Assembly, grant: true);
Device.Launch();
Console.Write(Device.Screen());
Device.RunUntilIdle();
Console.Write(Device.Screen());
return Device.Ended && Device.Crash != null ? 1 : 0;

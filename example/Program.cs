// The host's part: Android starts the activity marked MainLauncher; this prints what started.
using System;
using Android;
using SylaFen.Android;

Device.Launch(typeof(MainActivity).Assembly);
var main = Device.WaitForActivity<MainActivity>(TimeSpan.FromSeconds(10));

foreach (var activity in Device.Snapshot())
    Console.WriteLine(activity.GetType().Name);

return main == null ? 1 : 0;

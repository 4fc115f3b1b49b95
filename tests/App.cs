using System;
using FreshMvvm;
using SylaFen.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The app as the device starts it, once for all tests: the device and the container are process-wide.</summary>
    static class App
    {
        static readonly Lazy<MainActivity> Started = new Lazy<MainActivity>(() =>
        {
            Android.Device.Launch(typeof(MainActivity).Assembly);
            return Android.Device.WaitForActivity<MainActivity>(TimeSpan.FromSeconds(10));
        });

        public static MainActivity Main => Started.Value;

        public static T Resolve<T>() where T : class
        {
            Assert.NotNull(Main);
            return FreshIOC.Container.Resolve<T>();
        }
    }
}

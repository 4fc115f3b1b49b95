/*
 * Returns the current time shifted into the current merchant location's time zone, using the
 * offset in minutes stored with the order data. Without location data it returns the device's
 * local time unchanged.
 */
using System;
using FreshMvvm;
using NodaTime;
using SylaFen.Services;
using SylaFen.Models;
using SylaFen.Abstractions;
using Android.OS;

namespace SylaFen.Android.Services
{
    public class AndroidDateTimeService : IDateTimeService
    {
        public DateTime GetLocalTimeNow()
        {
            var time = DateTime.Now;
            var timeToTheMinute = new DateTime(time.Year,time.Month,time.Day,time.Hour,time.Minute,0,DateTimeKind.Local);
            var universaltime = timeToTheMinute.ToUniversalTime();
            // Above API 33 the UTC base comes from NodaTime's clock and keeps its seconds, instead
            // of using the minute-truncated local time.
            if ((int)Build.VERSION.SdkInt > 33)
            {
                universaltime =  NodaTime.SystemClock.Instance.GetCurrentInstant().ToDateTimeUtc();
            }

            var order = FreshIOC.Container.Resolve<IStorageService>().OrderData;
            if (order?.CurrentMerchantLocation?.LocationData == null)
                return time;

            // Offset minutes become hours, e.g. -300 gives -5.0, so 17:30 UTC is returned as
            // 12:30.
            var offset = ((double)order.CurrentMerchantLocation.LocationData.TimeZoneOffset / 60);

            var timeWithOffsetHours = universaltime.AddHours(offset);
            return timeWithOffsetHours;
        }
    }
}

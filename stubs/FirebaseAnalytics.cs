// Stand-in for Firebase Analytics: keeps each logged event in this process; nothing leaves the machine.
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Firebase.Analytics
{
    public class FirebaseAnalytics : Java.Lang.Object
    {
        static readonly FirebaseAnalytics Instance = new FirebaseAnalytics();

        public static List<(string Name, Bundle Parameters)> Events { get; } = new List<(string, Bundle)>();

        public static FirebaseAnalytics GetInstance(Context context) => Instance;

        public void LogEvent(string name, Bundle parameters)
        {
            lock (Events)
                Events.Add((name, parameters));
        }
    }
}

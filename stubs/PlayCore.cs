// Stand-in for Google Play Core's in-app updates: the types the update service holds.
namespace Xamarin.Google.Android.Play.Core.AppUpdate
{
    public interface IAppUpdateManager
    {
    }

    public class AppUpdateInfo : Java.Lang.Object
    {
    }
}

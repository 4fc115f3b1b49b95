// Stand-in for Xamarin.CommunityToolkit: XCT.Init, which only makes sure the toolkit is loaded.
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static bool IsInitialized { get; private set; }

        public static void Init() => IsInitialized = true;
    }
}

// Stand-in for Xamarin.Essentials: the permission results the app forwards to it are not needed
// by anything else here.
using Android.Content.PM;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }
}

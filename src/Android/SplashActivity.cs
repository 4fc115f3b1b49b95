/*
 * Launcher activity shown with the splash theme. Each time it resumes, it starts MainActivity from
 * a background task, and NoHistory drops it from the back stack once the user leaves it.
 */
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Content;
using AndroidX.AppCompat.App;

namespace SylaFen.Android
{
    [Activity(Theme = "@style/MyTheme.Splash", Icon = "@mipmap/ic_launcher",RoundIcon = "@mipmap/ic_launcher_round",Label ="TalriDex", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : AppCompatActivity
    {
        public override void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState)
        {
            base.OnCreate(savedInstanceState, persistentState);
        }

        void SimulateStartup()
        {
            this.StartActivity(new Intent(Application.Context, typeof(MainActivity)));
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The start request runs on a thread-pool task rather than inside OnResume itself.
            new Task(() => { SimulateStartup(); }).Start();
        }
    }
}

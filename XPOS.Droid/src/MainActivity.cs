/*
 * Android launcher activity: it initializes Xamarin.Essentials and Xamarin.Forms with this
 * activity and its saved state, then starts App with the path of xpos.db3. App stores that path
 * before it builds its first page.
 */
using System;
using System.IO;
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace XPOS.Droid
{
    /// <summary>
    /// Screen size and orientation changes are listed here, so rotating the device is reported to
    /// this activity instead of recreating it.
    /// </summary>
    [Activity(Label = "X-POS", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);

            // The settings file lives in the app's personal folder.
            string databaseLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "xpos.db3");
            LoadApplication(new App(databaseLocation));
        }
    }
}

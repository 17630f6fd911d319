using Xamarin.Forms;

namespace XPOS
{
    public partial class App : Application
    {
        public static string DatabaseLocation = string.Empty;

        public App(string databaseLocation)
        {
            InitializeComponent();

            // MainPage's constructor opens the SQLite file, so the path is set first.
            DatabaseLocation = databaseLocation;
            MainPage = new NavigationPage(new MainPage());
        }
    }
}

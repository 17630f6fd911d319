/*
 * Tests of start-up and settings. The app opens on MainPage inside a NavigationPage and creates
 * its local SQLite tables. Saving the settings keeps a single row and shows the values again. The
 * receipt screen connects to MariaDB on the saved port.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using MySqlConnector;
using SQLite;
using Xamarin.Forms;
using Xunit;
using XPOS.Models;
using static XPOS.Tests.Till;

namespace XPOS.Tests
{
    public class StartAndSettingsTests
    {
        [Fact]
        public void StartShowsTheLoginScreenInANavigationPageAndCreatesTheLocalTables()
        {
            string file = Start();

            var navigation = Assert.IsType<NavigationPage>(Host.Host.App.MainPage);
            Assert.Equal("X-POS", Assert.IsType<MainPage>(navigation.CurrentPage).Title);
            using (var connection = new SQLiteConnection(file))
            {
                Assert.NotNull(connection.GetTableInfo(nameof(RachunekClass)).FirstOrDefault());
                Assert.NotNull(connection.GetTableInfo(nameof(UstawieniaClass)).FirstOrDefault());
            }
        }

        [Fact]
        public void SavedSettingsAreOneRowWithAnEightDigitTillIdAndShowAgain()
        {
            string file = Start();
            // The till id is drawn on the first save. Saving again must keep it: the second read
            // of lblIdkasy is compared after the page is reopened.
            string first = SaveSettings("7");
            Do("tap Zapisz");
            string second = View<Label>("lblIdkasy").Text;
            Do("back", "tap ...");

            Assert.Contains("[Sukces]", Screen.ToString());
            Assert.Matches("^[0-9]{8}$", first);
            Assert.Equal(second, View<Label>("lblIdkasy").Text);
            Assert.Equal("7", View<Entry>("entryNrKasy").Text);
            Assert.Equal("3306", View<Entry>("entryPortMysql").Text);
            // Two saves still leave exactly one settings row in the local file.
            using (var connection = new SQLiteConnection(file))
                Assert.Equal(1, connection.Table<UstawieniaClass>().Count());
        }

        [Fact]
        public void TheReceiptScreenUsesThePortFromTheSettings()
        {
            Start();
            SaveSettings("8", "3306");
            Do("back", "tap Zaloguj");
            Assert.Equal("serwer: 127.0.0.1", View<Label>("lblTXT").Text);

            // Port 0 makes the system pick a free port. Stopping the listener leaves nothing
            // listening there.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string closed = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Start();
            SaveSettings("8", closed);
            Do("back");
            // Logging in against that port throws a MySqlException and leaves the login page
            // current.
            Assert.Throws<MySqlException>(() => Do("tap Zaloguj"));
            Assert.IsType<MainPage>(Host.Host.Current);
        }
    }
}

/*
 * Edits the single row of terminal settings kept in the local SQLite database: register number, a
 * generated terminal id, MySQL connection details and the shop address. The constructor loads the
 * stored values into the entry fields. The save button writes the fields back as a fresh row and
 * then reloads, so the label shows the id produced by that save. The private string fields carry
 * the values from the query to the controls.
 */
using System;
using SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XPOS.Models;

namespace XPOS
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Ustawienia : ContentPage
    {
        string nrkasy;
        string idkasy;
        string srvrdres;
        string srvrdbname;
        string srvrusername;
        string srvrpassword;
        string srvrport;
        string srvkodowanie;
        string adressklepu;
        public Ustawienia()
        {
            InitializeComponent();

            Odczytdanych();
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            ZapiszUstawienia();
            // Reload after saving so the id label shows the newly generated id rather than the
            // previous one.
            Odczytdanych();
        }

        private void Odczytdanych()
        {
            using (SQLiteConnection conn = new SQLiteConnection(App.DatabaseLocation, true))
            {
                // Creating the table first keeps the select from failing on first launch or when
                // the table is missing; on an existing table the stored data stays.
                conn.CreateTable<UstawieniaClass>();

                var polecenie = conn.CreateCommand("select * FROM UstawieniaClass");
                var qdane = polecenie.ExecuteQuery<UstawieniaClass>();

                // If several rows exist, the last one read wins; with no rows the fields keep
                // their values, null on first open, and the entries show empty.
                foreach (var q in qdane)
                {
                    nrkasy = q.NrKasy;
                    idkasy = q.IdKasy;
                    srvrdres = q.AdresMysql;
                    srvrusername = q.UserMysql;
                    srvrpassword = q.PassMysql;
                    srvrdbname = q.BazaMysql;
                    srvkodowanie = q.KodowanieMysql;
                    srvrport = q.PortMysql;
                    adressklepu = q.AdresSklepu;
                }

                entryNrKasy.Text = nrkasy;
                lblIdkasy.Text = idkasy;
                entryAdresMysql.Text = srvrdres;
                entryUserMysql.Text = srvrusername;
                entryPassMysql.Text = srvrpassword;
                entryBazaMysql.Text = srvrdbname;
                entryBazaKodowanieMysql.Text = srvkodowanie;
                entryPortMysql.Text = srvrport;
                entryAdresSklepu.Text = adressklepu;
            }
        }

        private void ZapiszUstawienia()
        {
            // Next excludes its upper bound, so the id lies between 10000000 and 99999998, always
            // eight digits, and a new one is drawn on every save.
            Random id = new Random();

            var wsk = new UstawieniaClass
            {
                NrKasy = entryNrKasy.Text,
                IdKasy = Convert.ToString(id.Next(10000000, 99999999)),
                AdresMysql = entryAdresMysql.Text,
                UserMysql = entryUserMysql.Text,
                PassMysql = entryPassMysql.Text,
                BazaMysql = entryBazaMysql.Text,
                KodowanieMysql = entryBazaKodowanieMysql.Text,
                PortMysql = entryPortMysql.Text,
                AdresSklepu = entryAdresSklepu.Text
            };

            using (SQLiteConnection conn = new SQLiteConnection(App.DatabaseLocation, true))
            {
                // Dropping and recreating leaves the table holding only the row about to be
                // inserted.
                conn.DropTable<UstawieniaClass>();

                conn.CreateTable<UstawieniaClass>();
                int d = conn.Insert(wsk);

                // Insert returns the number of rows added, so 1 means the settings were stored.
                if (d > 0)
                {
                    this.DisplayAlert("Sukces", "Zapisano ustawienia", "Ok");
                }
                else
                { this.DisplayAlert("Błąd", "Błąd zapisu ustawień", "Ok"); }
            }
        }
    }
}

/*
 * Helpers shared by the tests. They seed three products into MariaDB, start the app on a new
 * temporary SQLite file, send text commands to the host and read views, list rows and SQL results.
 * The assembly attribute turns off parallel tests because Host and Screen are static and hold one
 * app, one input and one output at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MySqlConnector;
using Xunit;
using XPOS.Host;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XPOS.Tests
{
    /// <summary>
    /// Drives the app as the stand-in host joins it, against the MariaDB database that .ci/run
    /// creates (xpos on 127.0.0.1, user and password xpos).
    /// </summary>
    static class Till
    {
        public const string Server = "SERVER=127.0.0.1;DATABASE=xpos;UID=xpos;PASSWORD=xpos";
        /// <summary>
        /// Screen collects all host output since the last Start; tests search it for alert titles
        /// such as [Błąd].
        /// </summary>
        public static StringWriter Screen;

        /// <summary>
        /// The static constructor runs once, before Till is first used. REPLACE overwrites rows
        /// left by earlier runs instead of failing on their ids. Values fill the table's columns by
        /// position.
        /// </summary>
        static Till()
        {
            foreach (object[] p in new[]
            {
                new object[] { 901, 9001, "Testowa Kawa Mielona", 13.20m, "5909990000011" },
                new object[] { 902, 9002, "Testowa Kawa Ziarnista", 49.99m, "5909990000028" },
                new object[] { 903, 9003, "Testowa Herbata Czarna", 5.50m, "5909990000035" },
            })
                Execute("REPLACE INTO plu_ps_product VALUES (@p0, @p1, 0, @p2, @p3, @p4, 'A', 23, 10, @p0)", p);
        }

        public static string Start()
        {
            Host.Host.Output = Screen = new StringWriter();
            // A new file name on each start means every test begins with empty local tables.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db3");
            Host.Host.Start(file);
            return file;
        }

        /// <summary>Saves the settings through the Ustawienia page and returns the till id it drew.</summary>
        public static string SaveSettings(string nrKasy, string port = "3306")
        {
            Do("tap ...", "type entryNrKasy " + nrKasy, "type entryAdresMysql 127.0.0.1", "type entryUserMysql xpos",
               "type entryPassMysql xpos", "type entryBazaMysql xpos", "type entryBazaKodowanieMysql utf8mb4",
               "type entryPortMysql " + port, "type entryAdresSklepu http://127.0.0.1/", "tap Zapisz");
            // Read after saving, this label holds the till id the app drew.
            return View<Xamarin.Forms.Label>("lblIdkasy").Text;
        }

        /// <summary>Starts the app, saves the settings and logs in; returns the till id.</summary>
        public static string Login(string nrKasy, params string[] products)
        {
            Start();
            string id = SaveSettings(nrKasy);
            Do("back", "tap Zaloguj");
            // Each product is a separate search, typed and confirmed with enter.
            foreach (string product in products) Do("type entryPLU " + product, "enter entryPLU");
            return id;
        }

        public static void Do(params string[] lines)
        {
            foreach (string line in lines) Host.Host.Run(line);
        }

        /// <summary>
        /// The cast throws when the named element is of another type.
        /// </summary>
        public static T View<T>(string name) => (T)Host.Host.Current.FindByName(name);

        /// <summary>
        /// Rows returns the visible text of a list: nazwaPOZ for receipt lines (listaPLUpoz) and
        /// nazwaZm for the product choices (listaPLU).
        /// </summary>
        public static List<string> Rows(string name) =>
            ((System.Collections.IEnumerable)View<Xamarin.Forms.ListView>(name).ItemsSource).Cast<object>()
                .Select(r => r is Views.Rachunek.listaPLUpoz p ? p.nazwaPOZ : ((Views.Rachunek.listaPLU)r).nazwaZm).ToList();

        /// <summary>
        /// Each call opens its own connection. GetValues keeps the MySQL types, so tests compare
        /// against decimal, int and string values directly.
        /// </summary>
        public static List<object[]> Query(string sql, params object[] values)
        {
            using (var connection = new MySqlConnection(Server))
            {
                connection.Open();
                using (MySqlDataReader reader = Command(connection, sql, values).ExecuteReader())
                {
                    var rows = new List<object[]>();
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                    return rows;
                }
            }
        }

        public static void Execute(string sql, params object[] values)
        {
            using (var connection = new MySqlConnection(Server))
            {
                connection.Open();
                Command(connection, sql, values).ExecuteNonQuery();
            }
        }

        static MySqlCommand Command(MySqlConnection connection, string sql, object[] values)
        {
            var command = new MySqlCommand(sql, connection);
            // Values bind to @p0, @p1 and so on in the order they are passed.
            for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
            return command;
        }
    }
}

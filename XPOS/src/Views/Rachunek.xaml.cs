/*
 * Builds and settles an open bill for one cash register against a MySQL database, using connection
 * settings read from a local SQLite table. The constructor must call Odczytdanych before any
 * database work, because every handler opens a new connection from the static PolaczeniezBazaSql
 * it builds. Open bill rows are rows of rachunek with rach_STAN = 0 for this register's NrKasy and
 * IdKasy. Adding, editing or deleting items changes those rows, then calls dane_listyPOZ to reload
 * the list, the totals and wartosccalegoparagonu. Finishing inserts a summary row, takes the next
 * number from the numery counter and stamps every open row with that number, state 5, the payment
 * form in rach_FP, the NIP and the czyNieFisk flag. The cash buttons compute change from
 * wartosccalegoparagonu.
 */
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XPOS.Models;
using SQLite;

namespace XPOS.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class Rachunek : ContentPage
    {
        /// <summary>
        /// Static, so every Rachunek page shares these settings; they stay empty strings until
        /// Odczytdanych copies them from the SQLite settings row.
        /// </summary>
        public static string GlAdresBazy = "";
        public static string GlNazwaBazy = "";
        public static string GlUzytBazy = "";
        public static string GlHasloBazy = "";
        public static string GlKodowanieBazy = "";
        public static string GlPortBazy = "";
        public static string AdresSklepu = "";
        /// <summary>
        /// NrKasy and IdKasy together scope every query on rachunek to this register; both are null
        /// until Odczytdanych finds a settings row.
        /// </summary>
        public static string NrKasy;
        public static string IdKasy;
        /// <summary>
        /// Connection string assembled by Odczytdanych; each database handler opens a new
        /// connection from it, so none of them works before the settings have been read.
        /// </summary>
        public static string PolaczeniezBazaSql;
        /// <summary>
        /// Total of the open bill as summed by dane_listyPOZ; the cash and change handlers subtract
        /// it from the amount paid, and KonczenieParagonu resets it to 0.
        /// </summary>
        private decimal wartosccalegoparagonu;
        /// <summary>
        /// rach_ID of the bill row last tapped in RachunekPozycje_ItemSelected;
        /// btnZapiszPoz_Clicked updates the row with this ID.
        /// </summary>
        private int zmienPOZ;
        /// <summary>
        /// Written into rach_NieFisk when a bill is finished: 0 from KoniecParagonu_Clicked, 1 from
        /// KoniecBezParagonu_Clicked.
        /// </summary>
        private int czyNieFisk;
        /// <summary>
        /// Payment form stored in rach_FP at finish; the payment buttons set it to "gotowka",
        /// "karta" or "inna", and KonczenieParagonu resets it to "gotowka".
        /// </summary>
        private string rach_FP = "gotowka";

        /// <summary>
        /// Loads the register and MySQL settings from SQLite into the static fields and builds the
        /// connection string from them.
        /// </summary>
        private void Odczytdanych()
        {
            //Odczyt danych do bazy sqlite
            using (SQLiteConnection connection = new SQLiteConnection(App.DatabaseLocation))
            {
                // Creating the table first lets the query below run on a fresh local database,
                // where it then returns no rows.
                connection.CreateTable<UstawieniaClass>();

                // If several settings rows exist, the last one read wins; with none, the fields
                // keep their earlier values and the connection string is built from empty parts.
                foreach (var ustawienia in connection.Query<UstawieniaClass>("select * FROM UstawieniaClass"))
                {
                    NrKasy = ustawienia.NrKasy;
                    IdKasy = ustawienia.IdKasy;
                    GlAdresBazy = ustawienia.AdresMysql;
                    GlUzytBazy = ustawienia.UserMysql;
                    GlHasloBazy = ustawienia.PassMysql;
                    GlNazwaBazy = ustawienia.BazaMysql;
                    GlKodowanieBazy = ustawienia.KodowanieMysql;
                    GlPortBazy = ustawienia.PortMysql;
                    AdresSklepu = ustawienia.AdresSklepu;
                }
                // An empty port setting leaves the client's default port.
                PolaczeniezBazaSql = "SERVER=" + GlAdresBazy + " ;DATABASE=" + GlNazwaBazy + " ;UID=" + GlUzytBazy + " ;PASSWORD=" + GlHasloBazy + " ;PORT=" + GlPortBazy + " ;CharSet = " + GlKodowanieBazy + ";" ;
            }
        }

        /// <summary>
        /// Settings must be read before dane_listyPOZ, which needs the connection string to load
        /// the open bill.
        /// </summary>
        public Rachunek()
        {
            InitializeComponent();
            // The edit and pick-list panels start hidden; the handlers show them only after a row
            // or an ambiguous search is chosen.
            OknoZmien.IsVisible = false;
            OknoWyboru.IsVisible = false;

            Odczytdanych();
            lblTXT.Text = "serwer: " + GlAdresBazy;
            dane_listyPOZ();

            //czyszczenie okna inputa kodu EAN
            entryEAN.Text = string.Empty;
            entryPLU.Text = string.Empty;
        }

        /// <summary>
        /// One open bill row as shown in RachunekPozycje; imgPOZ holds rach_PS_id_product, which
        /// RachunekPozycje_ItemSelected uses to look up the product image.
        /// </summary>
        public class listaPLUpoz
        {
            public int rachID { get; set; }
            public string nazwaPOZ { get; set; }
            public string eanPOZ { get; set; }
            public decimal cenaPOZ { get; set; }
            public decimal iloscPOZ { get; set; }
            public decimal wartPOZ { get; set; }
            public string imgPOZ { get; set; }
        }

        /// <summary>
        /// Rebuilt as a new list on every dane_listyPOZ call and bound to RachunekPozycje.
        /// </summary>
        public IList<listaPLUpoz> listaPLUpozs { get; set; }

        //Dane do pozycji w tablicy RACHUNEK
        private void dane_listyPOZ()
        {
            using MySqlConnection polaczenie = new MySqlConnection(PolaczeniezBazaSql);
            polaczenie.Open();
            // Only rows still in state 0 for this register are read, so rows stamped by
            // KonczenieParagonu or deleted by a cancel drop out of the list.
            string sqlRACHUNEKpoz = "SELECT * from rachunek WHERE rach_STAN=0 AND rachNRkasy = ?rnk AND rachIDkasy = ?rik";
            MySqlCommand zapRACHUNEKpoz = new MySqlCommand(sqlRACHUNEKpoz, polaczenie);
            zapRACHUNEKpoz.Parameters.Add(new MySqlParameter("rnk", NrKasy));
            zapRACHUNEKpoz.Parameters.Add(new MySqlParameter("rik", IdKasy));
            MySqlDataReader daneRACHUNEKpoz = zapRACHUNEKpoz.ExecuteReader();
            listaPLUpozs = new List<listaPLUpoz>();
            int i = 0;
            decimal wartparagonu = 0, ilosccalegoparagonu = 0;
            while (daneRACHUNEKpoz.Read())
            {
                // i numbers the rows from 1 in read order, and that number is prefixed to each
                // displayed name, for example "2. " followed by the item name.
                i = i + 1;
                // Totals add the already rounded values: rows worth 2.499 and 3.001 add up to 2.50
                // + 3.00 = 5.50, and quantities are rounded to three places before being summed.
                wartparagonu = wartparagonu + Math.Round(Convert.ToDecimal(daneRACHUNEKpoz["rach_WARTOSCbrutto"]), 2);
                ilosccalegoparagonu = ilosccalegoparagonu + Math.Round(Convert.ToDecimal(daneRACHUNEKpoz["rach_ILOSC"]), 3);
                listaPLUpozs.Add(new listaPLUpoz
                {
                    rachID = Convert.ToInt32(daneRACHUNEKpoz["rach_ID"]),
                    nazwaPOZ = i.ToString() + ". " + Convert.ToString(daneRACHUNEKpoz["rach_NAZWA"]),
                    cenaPOZ = Math.Round(Convert.ToDecimal(daneRACHUNEKpoz["rach_CENAbrutto"]), 2),
                    iloscPOZ = Math.Round(Convert.ToDecimal(daneRACHUNEKpoz["rach_ILOSC"]), 3),
                    wartPOZ = Math.Round(Convert.ToDecimal(daneRACHUNEKpoz["rach_WARTOSCbrutto"]), 2),
                    eanPOZ = Convert.ToString(daneRACHUNEKpoz["rach_PLU"]),
                    imgPOZ = Convert.ToString(daneRACHUNEKpoz["rach_PS_id_product"])
                });
                // The NIP box takes the value from the last row read; when there are no rows the
                // box keeps whatever text it had.
                txtNip.Text = Convert.ToString(daneRACHUNEKpoz["rach_NIP"]);

            }
            // With no open rows both totals show 0; the payment box is prefilled with the bill
            // value so the cash button gives change 0 by default.
            lblIloscPar.Text = Convert.ToString(ilosccalegoparagonu);
            lblWartPar.Text = Convert.ToString(wartparagonu);
            txtWplata.Text = Convert.ToString(wartparagonu);
            wartosccalegoparagonu = wartparagonu;
            daneRACHUNEKpoz.Close();
            // Assigning a new list object makes the ListView rebind to the fresh rows.
            RachunekPozycje.ItemsSource = listaPLUpozs;
            zapRACHUNEKpoz.ExecuteNonQuery();
            polaczenie.Close();
        }

        //Dane do Listy wyboru
        private void listaPLUview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Handles a pick from the candidate list that DodaniePozycji fills when a search
            // matches several products; it adds the picked product as a new bill row with quantity
            // 1.
            int i = 0, kodID = 0;
            int idProduct = 0, idAttribPro = 0, dodajOdliczFlag = 0;
            // The selected item is a listaPLU whose pluID carries id_plu, the key used in the
            // lookup below.
            kodID = ((listaPLU)e.SelectedItem).pluID;
            string nazwaPro = "", nameShort = "", eanPro = "", symbolVat = "";
            decimal cenaPro = 0, VatProcent = 0;
            MySqlConnection polaczenie = new MySqlConnection(PolaczeniezBazaSql);
            // kodID is an int, so the text added to the statement holds only digits.
            string selectStatementPRO = "SELECT * from plu_ps_product WHERE id_plu = " + kodID.ToString() + " ";
            polaczenie.Open();
            MySqlCommand zapPRO = new MySqlCommand(selectStatementPRO, polaczenie);
            MySqlDataReader readerPRO = zapPRO.ExecuteReader();
            while (readerPRO.Read())
            {
                // If several rows share the id_plu, the values from the last one read are
                // inserted; i ends as the number of rows read.
                i = i + 1;
                idProduct = Convert.ToInt32(readerPRO["id_product"]);
                idAttribPro = Convert.ToInt32(readerPRO["id_product_attribute"]);
                nazwaPro = Convert.ToString(readerPRO["name"]);
                nameShort = nazwaPro;
                // The short name keeps at most 25 characters: a 30-character name is cut to its
                // first 25, a shorter one is used as is.
                if (nameShort.Length > 25)
                {
                    nameShort = nameShort.Substring(0, 25);
                }
                else
                {
                    nameShort = nazwaPro;
                }
               
                cenaPro = Convert.ToDecimal(readerPRO["price"]);
                eanPro = Convert.ToString(readerPRO["ean13"]);
                symbolVat = Convert.ToString(readerPRO["rate_Symbol"]);
                VatProcent = Convert.ToDecimal(readerPRO["rate"]);
            }
            readerPRO.Close();
            zapPRO.ExecuteNonQuery();

            MySqlCommand insertCommand1 = new MySqlCommand("INSERT INTO rachunek (rachNRkasy, rachIDkasy, rach_NRpoz, rach_PLU, rach_EAN, rach_NAZWA, rach_NAZWAskt, rach_ILOSC, rach_CENAbrutto, rach_WARTOSCbrutto, rach_VATsymbol, rach_VAT, rach_JMsymbol, rach_NIP, rach_PS_id_product, rach_PS_id_product_attribute) VALUES(?rnk, ?rik, ?rnp, ?rpl, ?rea, ?rna, ?rns, ?ril, ?rcb, ?rwb, ?rvs, ?rva, ?rjm, ?rni, ?rpi, ?rpa)", polaczenie);
            insertCommand1.Parameters.Add(new MySqlParameter("rnk", NrKasy));
            insertCommand1.Parameters.Add(new MySqlParameter("rik", IdKasy));
            // rach_NRpoz receives i, the number of rows the lookup returned, and rach_PLU receives
            // dodajOdliczFlag, which is 0 here.
            insertCommand1.Parameters.Add(new MySqlParameter("rnp", i));
            insertCommand1.Parameters.Add(new MySqlParameter("rpl", dodajOdliczFlag));
            insertCommand1.Parameters.Add(new MySqlParameter("rea", eanPro));
            insertCommand1.Parameters.Add(new MySqlParameter("rna", nazwaPro));
            insertCommand1.Parameters.Add(new MySqlParameter("rns", nameShort));
            // Quantity is fixed at 1, so both the unit price and the row value are the price
            // rounded to two places.
            insertCommand1.Parameters.Add(new MySqlParameter("ril", 1));
            insertCommand1.Parameters.Add(new MySqlParameter("rcb", Math.Round(cenaPro, 2)));
            insertCommand1.Parameters.Add(new MySqlParameter("rwb", Math.Round(cenaPro, 2)));
            insertCommand1.Parameters.Add(new MySqlParameter("rvs", symbolVat));
            insertCommand1.Parameters.Add(new MySqlParameter("rva", VatProcent));
            insertCommand1.Parameters.Add(new MySqlParameter("rjm", ""));
            insertCommand1.Parameters.Add(new MySqlParameter("rni", ""));
            insertCommand1.Parameters.Add(new MySqlParameter("rpi", idProduct));
            insertCommand1.Parameters.Add(new MySqlParameter("rpa", idAttribPro));
            insertCommand1.ExecuteNonQuery();
            // After the reload the pick list and edit panels are closed and the finish and payment
            // panels are shown again.
            dane_listyPOZ();
            OknoZmien.IsVisible = false;
            OknoWyboru.IsVisible = false;
            OknoZakoncz.IsVisible = true;
            OknoPlatnosci.IsVisible = true;
        }

        private void SQL_Clicked(object sender, EventArgs e)
        {
            // An empty entry does nothing; otherwise the item is added, the list is refreshed and
            // both entry boxes are cleared for the next scan.
            if (entryEAN.Text != string.Empty)
            {
                DodaniePozycji();
                dane_listyPOZ();
                entryEAN.Focus();
                entryEAN.Text = string.Empty;
                entryPLU.Text = string.Empty;
            }
        }

        /// <summary>
        /// Adds an item typed into the PLU box; the finish and payment panels are hidden first and
        /// shown again only when something was entered.
        /// </summary>
        private void entryPLU_Completed(object sender, EventArgs e)
        {
            OknoZakoncz.IsVisible = false;
            OknoPlatnosci.IsVisible = false;

            if (entryPLU.Text != string.Empty)
            {
                // DodaniePozycji reads only entryEAN, so the PLU text is copied there before the
                // call.
                entryEAN.Text = entryPLU.Text;
                DodaniePozycji();
                dane_listyPOZ();
                entryEAN.Focus();
                entryEAN.Text = string.Empty;
                entryPLU.Text = string.Empty;
                OknoZakoncz.IsVisible = true;
                OknoPlatnosci.IsVisible = true;
            }
            

        }

        /// <summary>
        /// Looks the entry text up as an exact ean13 or as a case-insensitive part of the product
        /// name, then acts on the number of matches: one adds a bill row, none shows an alert,
        /// several fill the pick list.
        /// </summary>
        private void DodaniePozycji()
        {
            try
            {
                OknoWyboru.IsVisible = false;
                OknoZmien.IsVisible = false;
                int i = 0, plu_id = 0, attrib_id = 0;
                String plName = "";
                String plNameShort = "";
                // plPLU stays 0 here, so rach_PLU always receives 0 from this method.
                int plPLU = 0;
                String plEan = "";
                decimal plPrice = 0;
                String symbolVat = "";

                decimal VatProcent = 0;
                using MySqlConnection polaczenie = new MySqlConnection(PolaczeniezBazaSql);
                // The name pattern is wrapped in % signs, so typing "mleko" matches any name
                // containing it, in any case, as well as an ean13 equal to "mleko".
                string selectStatementPRO = "SELECT * from plu_ps_product WHERE  ean13=?ean   OR LOWER(NAME) LIKE LOWER(?nazwa)";
                polaczenie.Open();
                MySqlCommand zapPRO = new MySqlCommand(selectStatementPRO, polaczenie);
                zapPRO.Parameters.Add(new MySqlParameter("ean", entryEAN.Text));
                zapPRO.Parameters.Add(new MySqlParameter("nazwa", "%" + entryEAN.Text + "%"));
                MySqlDataReader readerPRO = zapPRO.ExecuteReader();
                while (readerPRO.Read())
                {
                    // As in the pick handler, i counts the matches and the fields hold the values
                    // of the last row read.
                    i = i + 1;
                    plu_id = Convert.ToInt32(readerPRO["id_product"]);
                    attrib_id = Convert.ToInt32(readerPRO["id_product_attribute"]);
                    plName = Convert.ToString(readerPRO["name"]);
                    plNameShort = plName;
                    if (plNameShort.Length > 25)
                    {
                        plNameShort = plNameShort.Substring(0, 25);
                    }
                    else
                    {
                        plNameShort = plName;
                    }
                    plPrice = Convert.ToDecimal(readerPRO["price"]);
                    plEan = Convert.ToString(readerPRO["ean13"]);
                    symbolVat = Convert.ToString(readerPRO["rate_Symbol"]);
                    VatProcent = Convert.ToDecimal(readerPRO["rate"]);
                }
                readerPRO.Close();
                zapPRO.ExecuteNonQuery();
                // Exactly one match inserts it at once with quantity 1 and reloads the bill.
                if (i == 1)
                {
                    MySqlCommand insertCommand1 = new MySqlCommand("INSERT INTO rachunek (rachNRkasy, rachIDkasy, rach_NRpoz, rach_PLU, rach_EAN, rach_NAZWA, rach_NAZWAskt, rach_ILOSC, rach_CENAbrutto, rach_WARTOSCbrutto, rach_VATsymbol, rach_VAT, rach_JMsymbol, rach_NIP, rach_PS_id_product, rach_PS_id_product_attribute) VALUES(?rnk, ?rik, ?rnp, ?rpl, ?rea, ?rna, ?rns, ?ril, ?rcb, ?rwb, ?rvs, ?rva, ?rjm, ?rni, ?rpi, ?rpa)", polaczenie);
                    insertCommand1.Parameters.Add(new MySqlParameter("rnk", NrKasy));
                    insertCommand1.Parameters.Add(new MySqlParameter("rik", IdKasy));
                    insertCommand1.Parameters.Add(new MySqlParameter("rnp", i));
                    insertCommand1.Parameters.Add(new MySqlParameter("rpl", plPLU));
                    insertCommand1.Parameters.Add(new MySqlParameter("rea", plEan));
                    insertCommand1.Parameters.Add(new MySqlParameter("rna", plName));
                    insertCommand1.Parameters.Add(new MySqlParameter("rns", plNameShort));
                    insertCommand1.Parameters.Add(new MySqlParameter("ril", 1));
                    insertCommand1.Parameters.Add(new MySqlParameter("rcb", Math.Round(plPrice,2)));
                    insertCommand1.Parameters.Add(new MySqlParameter("rwb", Math.Round(plPrice,2)));
                    insertCommand1.Parameters.Add(new MySqlParameter("rvs", symbolVat));
                    insertCommand1.Parameters.Add(new MySqlParameter("rva", VatProcent));
                    insertCommand1.Parameters.Add(new MySqlParameter("rjm", ""));
                    insertCommand1.Parameters.Add(new MySqlParameter("rni", ""));
                    insertCommand1.Parameters.Add(new MySqlParameter("rpi", plu_id));
                    insertCommand1.Parameters.Add(new MySqlParameter("rpa", attrib_id));
                    insertCommand1.ExecuteNonQuery();
                    dane_listyPOZ();
                }

                // No match leaves the bill unchanged and shows the searched text in the alert.
                if (i == 0)
                {
                    DisplayAlert("Brak towaru", "Brak towaru o numerze " + entryEAN.Text + ".", "OK");
                }

                // Several matches run the same search again to fill the candidate list; the item
                // is added only when the user picks one in listaPLUview_ItemSelected.
                if (i > 1)
                {
                    OknoZmien.IsVisible = false;
                    OknoWyboru.IsVisible = true;
                    string selectStatement = "SELECT * from plu_ps_product WHERE ean13=?ean   OR LOWER(NAME) LIKE LOWER(?nazwa) ";
                    MySqlCommand zapLista = new MySqlCommand(selectStatement, polaczenie);
                    zapLista.Parameters.Add(new MySqlParameter("ean", entryEAN.Text));
                    zapLista.Parameters.Add(new MySqlParameter("nazwa", "%" + entryEAN.Text + "%"));
                    MySqlDataReader reader = zapLista.ExecuteReader();
                    listaPLUs = new List<listaPLU>();
                    while (reader.Read())
                    {

                        // The image URL joins AdresSklepu, the img column and a fixed size suffix.
                        listaPLUs.Add(new listaPLU
                        {
                            pluID = Convert.ToInt32(reader["id_plu"]),
                            nazwaZm = Convert.ToString(reader["name"]),
                            cenaZm = Math.Round(Convert.ToDecimal(reader["price"]),2),
                            stanZm = Convert.ToString(reader["quantity"]),
                            eanZm = Convert.ToString(reader["ean13"]),
                            imgZm = AdresSklepu + Convert.ToString(reader["img"]) + "-small_default/img.jpg"
                        });
                    }
                    reader.Close();
                    listaPLUview.ItemsSource = listaPLUs;
                    zapLista.ExecuteNonQuery();
                }
                polaczenie.Close();
            }
            catch (Exception ex)
            {
                // Any failure in the lookup or insert is reported as an alert with the exception
                // message; the using declaration still disposes the connection when the try block
                // is left.
                DisplayAlert("Błąd", ex.Message, "OK");
            }
        }

        /// <summary>
        /// A candidate product in the pick list; pluID carries id_plu, and stanZm holds the
        /// quantity column as text.
        /// </summary>
        public class listaPLU
        {
            public int pluID { get; set; }
            public string nazwaZm { get; set; }
            public string eanZm { get; set; }
            public decimal cenaZm { get; set; }
            public string stanZm { get; set; }
            public string imgZm { get; set; }
        }

        /// <summary>
        /// Replaced by a new list on each search that has several matches.
        /// </summary>
        public IList<listaPLU> listaPLUs { get; set; }

        /// <summary>
        /// Opens the edit panel for a tapped bill row: it hides the other panels, remembers the row
        /// in zmienPOZ, fills the quantity and price boxes, then loads a larger product image.
        /// </summary>
        private void RachunekPozycje_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            OknoZmien.IsVisible = false;
            OknoWyboru.IsVisible = false;
            OknoPlatnosci.IsVisible = false;
            OknoZakoncz.IsVisible = false;
            var selectedPozycja = (listaPLUpoz)e.SelectedItem;
            zmienPOZ = selectedPozycja.rachID;
            lblNazwaZmian.Text = selectedPozycja.nazwaPOZ;
            txtIlosc.Text = Convert.ToString(selectedPozycja.iloscPOZ);
            txtCena.Text = Convert.ToString(selectedPozycja.cenaPOZ);
            string adresfotoselpoz;
            MySqlConnection polaczenie = new MySqlConnection(PolaczeniezBazaSql);
            polaczenie.Open();
            string sqlselpoz = "SELECT img FROM plu_ps_product WHERE id_product=?idp LIMIT 1";
            MySqlCommand polFotselpoz = new MySqlCommand(sqlselpoz, polaczenie);
            // The lookup key is imgPOZ, which carries rach_PS_id_product, matched against
            // id_product.
            polFotselpoz.Parameters.Add(new MySqlParameter("idp", selectedPozycja.imgPOZ));
            MySqlDataReader datPolFotselpoz = polFotselpoz.ExecuteReader();
            // LIMIT 1 allows at most one pass; with no matching product the image keeps whatever
            // it showed before.
            while (datPolFotselpoz.Read())
            {
                adresfotoselpoz = AdresSklepu + Convert.ToString(datPolFotselpoz["img"]) + "-home_default/img.jpg";
                fotka.Source = adresfotoselpoz;
            }
            datPolFotselpoz.Close();
            polaczenie.Close();
            OknoZmien.IsVisible = true;
        }

        private void UsunPozycje_Clicked(object sender, EventArgs e)
        {
            // The context-menu item carries the bound bill row in CommandParameter, so the delete
            // targets that row's rach_ID.
            var UsunPozycjaID = (sender as MenuItem).CommandParameter as listaPLUpoz;
            MySqlConnection polaczenie = new MySqlConnection(PolaczeniezBazaSql);
            polaczenie.Open();
            string sqlUsunPoz = "DELETE from rachunek WHERE rach_ID = " + UsunPozycjaID.rachID.ToString() + " ";
            MySqlCommand zapUsunPoz = new MySqlCommand(sqlUsunPoz, polaczenie);
            zapUsunPoz.ExecuteNonQuery();
            polaczenie.Close();
            // Reloading recounts the totals and renumbers the remaining rows from 1.
            dane_listyPOZ();
            OknoZmien.IsVisible = false;
            OknoWyboru.IsVisible = false;

        }
         /// <summary>
         /// Saves the edited price and quantity for the row in zmienPOZ and stores price times
         /// quantity as the new row value.
         /// </summary>
         private void btnZapiszPoz_Clicked(object sender, EventArgs e)
        {
            string cenaPozZmian = txtCena.Text;
            if (String.IsNullOrEmpty(cenaPozZmian)) cenaPozZmian = "0";
            // Empty fields count as 0; the text is read using the device culture, so "2,5" works on
            // a Polish-culture device, and text that is not a number shows an alert and saves nothing.
            if (!decimal.TryParse(cenaPozZmian, out decimal cenaPozwart)) { DisplayAlert("Błąd", "To nie jest liczba: " + cenaPozZmian, "OK"); return; }
            string iloPozZmian = txtIlosc.Text;
            if (String.IsNullOrEmpty(iloPozZmian)) iloPozZmian = "0";
            if (!decimal.TryParse(iloPozZmian, out decimal iloPozwart)) { DisplayAlert("Błąd", "To nie jest liczba: " + iloPozZmian, "OK"); return; }
            // For price 2,5 and quantity 3, the value is 7,5, which is written as 7.5 after the
            // comma replacement below.
            decimal wartDoZapis = cenaPozwart * iloPozwart;
            // Decimal commas become dots so the numbers fit SQL syntax.
            string cenPozZmi = Convert.ToString(cenaPozwart).Replace(",", ".");
            string iloPozZmi = Convert.ToString(iloPozwart).Replace(",", ".");
            string wartPozZmi = Convert.ToString(wartDoZapis).Replace(",", ".");
            MySqlConnection polaczenie = new MySqlConnection(PolaczeniezBazaSql);
            polaczenie.Open();
            // The row to change is the one last tapped in RachunekPozycje_ItemSelected.
            string sqlZmienPoz = "UPDATE rachunek SET rach_ILOSC = " + iloPozZmi + ", rach_CENAbrutto = " + cenPozZmi + ", rach_WARTOSCbrutto = " + wartPozZmi + " WHERE rach_ID = " + zmienPOZ.ToString() + " ";
            MySqlCommand zapZmienPoz = new MySqlCommand(sqlZmienPoz, polaczenie);
            zapZmienPoz.ExecuteNonQuery();
            polaczenie.Close();
            // After the reload the edit panel closes and the payment and finish panels return.
            dane_listyPOZ();
            OknoZmien.IsVisible = false;
            OknoWyboru.IsVisible = false;
            OknoPlatnosci.IsVisible = true;
            OknoZakoncz.IsVisible = true;
        }

        private void AnulujParagon_Clicked(object sender, EventArgs e)
        {
            
            // The confirm dialog is awaited inside the queued lambda, so the handler returns
            // before the user answers.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await DisplayAlert("Uwaga!", "Anulowac cały paragonm?", "Tak", "Nie"))
                {
                    MySqlConnection polaczenie = new MySqlConnection(PolaczeniezBazaSql);
                    polaczenie.Open();
                    // Only open rows of this register are removed; rows already stamped with a
                    // number stay.
                    string sqlUsunCala = "DELETE from rachunek WHERE rachNRkasy = ?rnk AND rachIDkasy = ?rik AND rach_STAN = 0 ";
                    MySqlCommand zapUsunCala = new MySqlCommand(sqlUsunCala, polaczenie);
                    zapUsunCala.Parameters.Add(new MySqlParameter("rnk", NrKasy));
                    zapUsunCala.Parameters.Add(new MySqlParameter("rik", IdKasy));
                    zapUsunCala.ExecuteNonQuery();
                    polaczenie.Close();
                    dane_listyPOZ();
                    OknoZmien.IsVisible = false;
                    OknoWyboru.IsVisible = false;
                }
            });
            // This runs straight away, before the answer, so the change label is reset even when
            // the cancel is declined.
            lblReszta.Text = "0.00";



        }

        /// <summary>
        /// Finishes the bill with the flag set to 0; the flag must be set before KonczenieParagonu,
        /// which writes it into every row.
        /// </summary>
        private void KoniecParagonu_Clicked(object sender, EventArgs e)
        {
            czyNieFisk = 0;
            KonczenieParagonu();
            lblReszta.Text = "0.00";
        }

        /// <summary>
        /// Closes the open bill: inserts a summary row, takes the next bill number, stamps all open
        /// rows with it and resets the page for a new bill.
        /// </summary>
        public void KonczenieParagonu()
        {
            MySqlConnection polaczenie = new MySqlConnection(PolaczeniezBazaSql);
            polaczenie.Open();
            //Dodanie do pozycji podsumowującej paragon
            MySqlCommand insertPods = new MySqlCommand("INSERT INTO rachunek (rachNRkasy, rachIDkasy, rach_NRpoz, rach_NAZWA, rach_STAN) VALUES(?rnk, ?rik, ?rnp, ?rna, ?rst)", polaczenie);
            insertPods.Parameters.Add(new MySqlParameter("rnk", NrKasy));
            insertPods.Parameters.Add(new MySqlParameter("rik", IdKasy));
            // Position 100000 and the name "-----" set this row apart from item rows, which get
            // their position from the match count.
            insertPods.Parameters.Add(new MySqlParameter("rnp", 100000));
            insertPods.Parameters.Add(new MySqlParameter("rna", "-----"));
            insertPods.Parameters.Add(new MySqlParameter("rst", "0"));
            insertPods.ExecuteNonQuery();

            //Dodanie 1 do następnego numer paragonu "nr_nr" w tablicy "numery"
            // The increment and the read share one transaction, which holds the numery row until
            // the number is read, so two registers finishing together never get the same number.
            MySqlTransaction transakcja = polaczenie.BeginTransaction();
            string sqlUpdateNumPar = "UPDATE numery SET nr_nr = nr_nr + 1 WHERE nr_id = 1";
            MySqlCommand zapUpdateNumPar = new MySqlCommand(sqlUpdateNumPar, polaczenie, transakcja);
            zapUpdateNumPar.ExecuteNonQuery();

            //Odczyt następnego numeru paragonu

            double nastNumPar = 0;
            string sqlselNumPar = "SELECT nr_nr FROM numery WHERE nr_id=1";
            MySqlCommand polNumPar = new MySqlCommand(sqlselNumPar, polaczenie, transakcja);
            MySqlDataReader datPolNumPar = polNumPar.ExecuteReader();
            while (datPolNumPar.Read())
            {
                // If the counter was 41, the update makes it 42 and 42 is read here; a missing row
                // would leave 0.
                nastNumPar = Convert.ToDouble(datPolNumPar["nr_nr"]);
            }
            datPolNumPar.Close();
            transakcja.Commit();

            //Zakończenie wszystkich pozycji tablicy Rachunek i ustawienie im numeru paragonu
            string sqlUpdateRach = "UPDATE rachunek SET rachNRrach = \"" + nastNumPar.ToString() + "\", rach_STAN=5, rach_NieFisk = " + czyNieFisk.ToString() + ", rach_NIP = ?rni, rach_FP = \"" + rach_FP + "\" WHERE rachNRkasy = ?rnk AND rachIDkasy = ?rik AND rach_STAN = 0 ";
            MySqlCommand zapUpdateRach = new MySqlCommand(sqlUpdateRach, polaczenie);
            zapUpdateRach.Parameters.Add(new MySqlParameter("rni", txtNip.Text));
            zapUpdateRach.Parameters.Add(new MySqlParameter("rnk", NrKasy));
            zapUpdateRach.Parameters.Add(new MySqlParameter("rik", IdKasy));
            zapUpdateRach.ExecuteNonQuery();
            polaczenie.Close();
            // The reload finds no open rows, so the list empties and the totals return to 0 before
            // the payment form and NIP are reset.
            dane_listyPOZ();
            OknoZmien.IsVisible = false;
            OknoWyboru.IsVisible = false;
            wartosccalegoparagonu = 0;
            lblFormaPlatnosci.Text = "Formy płatności";
            rach_FP = "gotowka";
            txtNip.Text = "";
        }

        /// <summary>
        /// Closes the edit panel without saving and reloads the bill, so the edit boxes' values are
        /// discarded.
        /// </summary>
        private void btnSchowajOzmian_Clicked(object sender, EventArgs e)
        {
            OknoZmien.IsVisible = false;
            OknoWyboru.IsVisible = false;
            OknoPlatnosci.IsVisible = true;
            OknoZakoncz.IsVisible = true;
            dane_listyPOZ();
        }

        private void piecset_Clicked(object sender, EventArgs e)
        {
            rach_FP = "gotowka";
            // Change for a 500 note: with a total of 37.40 the label shows 462.60; a total above
            // the note gives a negative result.
            decimal reszta = 500 - wartosccalegoparagonu;

            lblReszta.Text = reszta.ToString();
        }

        private void dwiescie_Clicked(object sender, EventArgs e)
        {
            rach_FP = "gotowka";
            // Same rule for a 200 note: a total of 37.40 gives 162.60.
            decimal reszta = 200 - wartosccalegoparagonu;
            lblReszta.Text = reszta.ToString();
        }

        private void sto_Clicked(object sender, EventArgs e)
        {
            rach_FP = "gotowka";
            decimal reszta = 100 - wartosccalegoparagonu;
            lblReszta.Text = reszta.ToString();
        }

        private void piecdziesiat_Clicked(object sender, EventArgs e)
        {
            rach_FP = "gotowka";
            // With a 50 note and a total of 37.40 the change is 12.60.
            decimal reszta = 50 - wartosccalegoparagonu;
            lblReszta.Text = reszta.ToString();
        }

        private void dwadziescia_Clicked(object sender, EventArgs e)
        {
            rach_FP = "gotowka";
            decimal reszta = 20 - wartosccalegoparagonu;
            lblReszta.Text = reszta.ToString();
        }

        private void dziesiec_Clicked(object sender, EventArgs e)
        {
            rach_FP = "gotowka";
            // With a 10 note any total above 10 shows a negative change.
            decimal reszta = 10 - wartosccalegoparagonu;
            lblReszta.Text = reszta.ToString();
        }

        /// <summary>
        /// Cash payment for the typed amount; the payment box starts as the bill total, so an
        /// unchanged box gives change 0.
        /// </summary>
        private void btnplGotowka_Clicked(object sender, EventArgs e)
        {
            rach_FP = "gotowka";
            // An empty payment box, or one that is not a number in the device culture, shows an alert.
            if (!decimal.TryParse(txtWplata.Text, out decimal wplata)) { DisplayAlert("Błąd", "To nie jest liczba: " + txtWplata.Text, "OK"); return; }
            // Paying 100 on a total of 37.40 shows 62.60.
            decimal reszta = wplata - wartosccalegoparagonu;
            lblReszta.Text = reszta.ToString();
            lblFormaPlatnosci.Text = "Forma płatności: GOTÓWKA";
        }
        /// <summary>
        /// Only records the payment form and its label; it is stored in the rows when the bill is
        /// finished.
        /// </summary>
        private void btnplInna_Clicked(object sender, EventArgs e)
        {
            rach_FP = "inna";
            lblFormaPlatnosci.Text = "Forma płatności: INNA";
        }

        /// <summary>
        /// Only records card payment and its label; no change is computed.
        /// </summary>
        private void btnplKarta_Clicked(object sender, EventArgs e)
        {
            rach_FP = "karta";
            lblFormaPlatnosci.Text = "Forma płatności: KARTA";
        }

        /// <summary>
        /// Writes the NIP onto all open rows of this register right away; KonczenieParagonu writes
        /// the box value again when the bill is finished.
        /// </summary>
        private void btnNIP_Clicked(object sender, EventArgs e)
        {
            MySqlConnection polaczenie = new MySqlConnection(PolaczeniezBazaSql);
            polaczenie.Open();
            string sqlUpdateNIP = "UPDATE rachunek SET rach_NIP = ?rni WHERE rachNRkasy = ?rnk AND rachIDkasy = ?rik AND rach_STAN = 0  ";
            MySqlCommand zapUpdateNIP = new MySqlCommand(sqlUpdateNIP, polaczenie);
            zapUpdateNIP.Parameters.Add(new MySqlParameter("rni", txtNip.Text));
            zapUpdateNIP.Parameters.Add(new MySqlParameter("rnk", NrKasy));
            zapUpdateNIP.Parameters.Add(new MySqlParameter("rik", IdKasy));
            zapUpdateNIP.ExecuteNonQuery();
            polaczenie.Close();
        }
        /// <summary>
        /// Finishes the bill with the flag set to 1; unlike the other finish button, it leaves the
        /// change label as it was.
        /// </summary>
        private void KoniecBezParagonu_Clicked(object sender, EventArgs e)
        {
            czyNieFisk = 1;
            KonczenieParagonu();
            
        }
    }
}

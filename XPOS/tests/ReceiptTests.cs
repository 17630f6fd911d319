/*
 * xUnit tests of the receipt screen. Each test starts a fresh app through Till, saves settings
 * under its own till number and drives the pages with text commands such as tap, type, enter, pick
 * and menu. Results are checked twice: on the visible views and lists, and in the MariaDB rachunek
 * table through Lines. Lines filters on the till id, so a test reads back only the rows stored
 * under its own id. In these assertions rach_STAN 0 marks an open line and 5 a closed one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xunit;
using static XPOS.Tests.Till;

namespace XPOS.Tests
{
    public class ReceiptTests
    {
        /// <summary>
        /// Rows come back in rach_ID order, which is the order they were inserted, with only the
        /// requested columns; the default is the line name.
        /// </summary>
        static List<object[]> Lines(string id, string columns = "rach_NAZWA") =>
            Query("SELECT " + columns + " FROM rachunek WHERE rachIDkasy = @p0 ORDER BY rach_ID", id);

        /// <summary>
        /// Every row inserted here has quantity 2, price 1.5 and value 3, so the screen's count and
        /// total can be predicted; stan chooses open (0) or closed (5).
        /// </summary>
        static void Line(string nrKasy, string id, string name, int stan) =>
            Execute("INSERT INTO rachunek (rachNRkasy, rachIDkasy, rach_NAZWA, rach_ILOSC, rach_CENAbrutto, rach_WARTOSCbrutto, rach_STAN) VALUES (@p0, @p1, @p2, 2, 1.5, 3, @p3)",
                nrKasy, id, name, stan);

        static bool Shown(string panel) => View<StackLayout>(panel).IsVisible;

        [Fact]
        public void LoginListsOnlyThisTillsOpenLinesWithCountAndTotal()
        {
            Start();
            string id = SaveSettings("11");
            Line("11", id, "Otwarta", 0);
            Line("11", id, "Zamknięta", 5);
            // This row is stored under the id with its first character replaced by "0".
            Line("11", "0" + id.Substring(1), "Obca", 0);
            Do("back", "tap Zaloguj");

            // Only the open row of this till id is listed. Its quantity 2 and value 3 fill the
            // count and total, and the payment field starts at the total.
            Assert.Equal(new[] { "1. Otwarta" }, Rows("RachunekPozycje"));
            Assert.Equal(2.000m.ToString(), View<Label>("lblIloscPar").Text);
            Assert.Equal(3.00m.ToString(), View<Label>("lblWartPar").Text);
            Assert.Equal(3.00m.ToString(), View<Entry>("txtWplata").Text);
        }

        [Fact]
        public void AddingFindsOneProductByEanOrNameAndOtherwiseAlertsOrOffersTheChoice()
        {
            string id = Login("12");
            // The EAN finds product 901. "hERBATA" finds Herbata Czarna despite the mixed case.
            // Each is added as its own line.
            Do("type entryEAN 5909990000011", "enter entryEAN", "type entryPLU hERBATA", "enter entryPLU");
            Assert.Equal(new[] { "1. Testowa Kawa Mielona", "2. Testowa Herbata Czarna" }, Rows("RachunekPozycje"));
            // Every line added from a search gets quantity 1.
            Assert.All(Lines(id, "rach_ILOSC"), r => Assert.Equal(1m, r[0]));

            // An empty search neither adds a line nor opens the choice list.
            Do("type entryPLU", "enter entryPLU");
            Assert.False(Shown("OknoWyboru"));
            Do("type entryPLU nie-ma-takiego", "enter entryPLU");
            Assert.Contains("[Brak towaru]", Screen.ToString());
            // This product row sets only id, name and EAN, and entering its EAN gives an alert
            // titled Błąd.
            Execute("REPLACE INTO plu_ps_product (id_plu, name, ean13) VALUES (904, 'Testowy Cukier', '5909990000042')");
            Do("type entryPLU 5909990000042", "enter entryPLU");
            Assert.Contains("[Błąd]", Screen.ToString());
            // "kawa" matches two products, so the choice list opens with both and no line is
            // added, leaving the count at 2.
            Do("type entryPLU kawa", "enter entryPLU");
            Assert.True(Shown("OknoWyboru"));
            Assert.Equal(new[] { "Testowa Kawa Mielona", "Testowa Kawa Ziarnista" }, Rows("listaPLUview"));
            Assert.Equal(2, Lines(id).Count);
        }

        [Fact]
        public void ChoosingFromTheListAddsThatProductAndClosesTheList()
        {
            // The search "kawa" leaves the choice list open; index 1 is Kawa Ziarnista at 49.99.
            string id = Login("13", "kawa");
            Do("pick listaPLUview 1");

            Assert.False(Shown("OknoWyboru"));
            Assert.Equal(new[] { "1. Testowa Kawa Ziarnista" }, Rows("RachunekPozycje"));
            Assert.Equal(new object[] { 1m, 49.99m }, Lines(id, "rach_ILOSC, rach_CENAbrutto").Single());
        }

        [Fact]
        public void EditingALineStoresQuantityPriceAndTheirProduct()
        {
            string id = Login("14", "herbata");
            Do("pick RachunekPozycje 0");
            Assert.True(Shown("OknoZmien"));
            Assert.Equal("1. Testowa Herbata Czarna", View<Label>("lblNazwaZmian").Text);
            Assert.Equal(1.000m.ToString(), View<Entry>("txtIlosc").Text);
            Assert.Equal(5.50m.ToString(), View<Entry>("txtCena").Text);
            // The image address is built from the shop address saved in the settings.
            Assert.Equal("http://127.0.0.1/903-home_default/img.jpg", ((UriImageSource)View<Image>("fotka").Source).Uri.ToString());

            Do("type txtIlosc " + 2.5m, "type txtCena " + 3.99m, "tap Zapisz");
            // The stored value is quantity times price: 2.5 × 3.99 = 9.975.
            Assert.Equal(new object[] { 2.5m, 3.99m, 9.975m }, Lines(id, "rach_ILOSC, rach_CENAbrutto, rach_WARTOSCbrutto").Single());
            // Emptied quantity and price fields are saved as zero, and so is the value.
            Do("pick RachunekPozycje 0", "type txtIlosc", "type txtCena", "tap Zapisz");
            Assert.Equal(new object[] { 0m, 0m, 0m }, Lines(id, "rach_ILOSC, rach_CENAbrutto, rach_WARTOSCbrutto").Single());
            Do("pick RachunekPozycje 0", "type txtCena abc", "tap Zapisz");
            Assert.Contains("[Błąd] To nie jest liczba: abc", Screen.ToString());

            // Closing the edit panel with X brings the payment panel back.
            Do("pick RachunekPozycje 0", "tap X");
            Assert.False(Shown("OknoZmien"));
            Assert.True(Shown("OknoPlatnosci"));
        }

        [Fact]
        public void DeletingALineThroughItsContextAction()
        {
            string id = Login("15", "herbata", "5909990000011");
            // The context action removes row 0 (the tea) from the list and the table, and the
            // remaining line is renumbered 1.
            Do("menu RachunekPozycje 0 Usuń Pozycję");

            Assert.Equal(new[] { "1. Testowa Kawa Mielona" }, Rows("RachunekPozycje"));
            Assert.Equal("Testowa Kawa Mielona", Lines(id).Single()[0]);
        }

        [Fact]
        public void CancellingAsksAndOnTakDeletesOnlyThisTillsOpenLines()
        {
            string id = Login("16", "herbata");
            string other = "0" + id.Substring(1);
            Line("16", id, "Zamknięta", 5);
            Line("16", other, "Obca", 0);
            // Each alert that asks reads one answer: the first tap gets "Nie", the second "Tak".
            Host.Host.Input = new StringReader("Nie\nTak\n");

            Do("tap Anuluj Paragon");
            Assert.Contains("(Tak/Nie)", Screen.ToString());
            Assert.Equal(2, Lines(id).Count);
            Do("tap Anuluj Paragon");
            // After "Tak" the open tea line is gone, but the closed line under the same id and the
            // row under the other id stay.
            Assert.Equal("Zamknięta", Lines(id).Single()[0]);
            Assert.Single(Lines(other));
            Assert.Empty(Rows("RachunekPozycje"));
        }

        [Fact]
        public void PayingShowsTheChangeAndStoresThePaymentForm()
        {
            string id = Login("17", "5909990000011");
            Do("type txtWplata " + 20m, "tap Gotówka");
            // The change is the payment minus the total: 20 − 13.20 = 6.80.
            Assert.Equal((20m - 13.20m).ToString(), View<Label>("lblReszta").Text);
            Do("type txtWplata", "tap Gotówka");
            Assert.Contains("[Błąd]", Screen.ToString());
            // The 50 button sets the payment directly: 50 − 13.20 = 36.80.
            Do("tap 50");
            Assert.Equal((50m - 13.20m).ToString(), View<Label>("lblReszta").Text);
            Do("tap Karta");
            Assert.Equal("Forma płatności: KARTA", View<Label>("lblFormaPlatnosci").Text);

            Do("tap Inna", "tap Zakoncz Paragon");
            // The chosen form is stored in lowercase on the lines when the receipt is finished.
            Assert.Equal("inna", Lines(id, "rach_FP").First()[0]);
        }

        [Fact]
        public void SavingTheNipStoresItOnEveryOpenLine()
        {
            string id = Login("18", "herbata", "5909990000011");
            Do("type txtNip 5260250274", "tap Zapisz NIP");

            Assert.Equal(new[] { "5260250274", "5260250274" }, Lines(id, "rach_NIP").Select(r => r[0]));
        }

        [Fact]
        public void FinishingClosesTheLinesUnderTheNextNumberAndClearsTheScreen()
        {
            string id = Login("19", "herbata", "5909990000011");
            // The receipt number is read before finishing, and the finished lines expect it plus
            // one.
            string next = (Convert.ToInt32(Query("SELECT nr_nr FROM numery WHERE nr_id = 1")[0][0]) + 1).ToString();
            Do("type txtNip 5260250274", "tap Karta", "tap Zakoncz Paragon");

            var closed = new object[] { next, 5, 0, "5260250274", "karta" };
            // Finishing adds a third line. All three carry the new number, state 5, NieFisk 0, the
            // NIP and "karta".
            Assert.Equal(new[] { closed, closed, closed }, Lines(id, "rachNRrach, rach_STAN, rach_NieFisk, rach_NIP, rach_FP"));
            // The added line is the "-----" separator with position 100000.
            Assert.Equal(new object[] { "-----", 100000 }, Lines(id, "rach_NAZWA, rach_NRpoz").Last());
            Assert.Empty(Rows("RachunekPozycje"));
            Assert.Equal("", View<Entry>("txtNip").Text);
            Assert.Equal("Formy płatności", View<Label>("lblFormaPlatnosci").Text);
        }

        [Fact]
        public void FinishingWithoutAFiscalReceiptMarksTheLines()
        {
            string id = Login("20", "herbata");
            Do("tap Zakoncz bez Paragonu");

            // Without a fiscal receipt, no separator line is added, and both lines get state 5 and
            // NieFisk 1.
            Assert.Equal(new[] { new object[] { 5, 1 }, new object[] { 5, 1 } }, Lines(id, "rach_STAN, rach_NieFisk"));
        }
    }
}

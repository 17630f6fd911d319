/*
 * Start page: its constructor makes sure the settings and bill tables exist in the local SQLite
 * database, and its buttons push the settings and bill pages onto the navigation stack.
 */
using System;
using XPOS.Models;
using XPOS.Views;
using Xamarin.Forms;
using SQLite;

namespace XPOS
{
    public partial class MainPage : ContentPage
    {
        public void NoweTabele()
        {
            // Any failure while creating the tables is swallowed, so the page still opens.
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(App.DatabaseLocation, true))
                {
                    conn.CreateTable<UstawieniaClass>();
                    conn.CreateTable<RachunekClass>();
                }
            }
            catch
            { }
        }
        public MainPage()
        {
            InitializeComponent();
            NoweTabele();
        }
        private void naviUstawienia_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Ustawienia());
        }

        private void Button_Clicked_1(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Rachunek());
        }
    }
}

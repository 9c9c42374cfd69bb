/*
 * Holds a list of strings derived from the ServerPaperSize enum, shared by the settings page.
 */
using IxsaZa.Controls;
using IxsaZa.Globals;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxsaZa.Views
{
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// This initializer runs once, so every SettingsPage instance shares this single list.
        /// </summary>
        public static List<string> ServerPaperSizes = Functions.GetEnumString<Variables.ServerPaperSize>();
    }
}

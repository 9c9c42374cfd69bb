using IxsaZa.Globals;
using IxsaZa.Resources;
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxsaZa.Helpers
{
    /// <summary>
    /// XAML markup extension that looks Text up in AppResources for the current culture; a key
    /// with no entry shows the key itself.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return "";

            return AppResources.ResourceManager.GetString(Text, AppResources.Culture) ?? Text;
        }

        /// <summary>
        /// The culture of the language chosen in Settings (Variables.Language).
        /// </summary>
        public static CultureInfo GetCurrentCultureInfo()
        {
            return Variables.Language == Variables.Lang.English ? new CultureInfo("en-US") : new CultureInfo("my-MM");
        }
    }
}

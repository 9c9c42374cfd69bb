/*
 * Holds two pieces of settings-page behaviour. The first sends a test print to the chosen
 * Bluetooth printer, or asks for printer setup first. The second builds a language-and-font popup
 * entirely in code and shows it with the Rg.Plugins.Popup navigation stack. The popup's pickers
 * bind to SelectedLanguage and SelectedFont on this page, and the OK button saves them through
 * SaveLanguageAndFont.
 */
using IxsaZa.Controls;
using IxsaZa.Globals;
using IxsaZa.Models;
using IxsaZa.Services;
using IxsaZa.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using IxsaZa.Resources;

namespace IxsaZa.Views
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// Runs as an async void event handler, so it returns to the UI loop at the first await.
        /// </summary>
        private async void PrintTest_Clicked(object sender, EventArgs e)
        {
            //check setup function
            if (SelectedBluetoothPrinter.Name == "None")
            {
                // The name "None" marks that no printer has been set up, so no print is attempted
                // and the user is prompted instead.
                await DisplayAlert("VALNOTEC Mobile", AppResources.PrinterSetUp, AppResources.OK);
                return;
            }
            //print test
            try
            {
                // Gets the platform print service and calls it with the printer's address, null
                // and true. Any exception thrown by this call ends in a long toast instead of
                // crashing the handler.
                DependencyService.Get<IPrintService>().Print(SelectedBluetoothPrinter.Address, null, true);
            }
            catch (Exception)
            {
                DependencyService.Get<IToast>().LongAlert(AppResources.NotPrintTest);
            }
        }

        /// <summary>
        /// Opens a modal popup that holds a title, a language picker, a font picker and Cancel/OK
        /// buttons.
        /// </summary>
        public async void InitializeSystemLanguageView()
        {
            // Two separate BoxViews are needed because a view can have only one parent, and a
            // divider appears twice in the layout.
            BoxView line1 = new BoxView
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["Line"]
            };
            BoxView line2 = new BoxView
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["Line"]
            };
            var titleLanguageView = new StackLayout
            {
                Padding = new Thickness(10),
                Children =
                {
                    new Label
                    {
                        Text = AppResources.LanguageAndFont,
                        Style = (Style)Xamarin.Forms.Application.Current.Resources["BoldTextStyle"],
                        FontSize = 18
                    },
                },
            };
            //set language
            var languageSelect = new Label
            {
                Text = AppResources.Language,
                Style = (Style)Xamarin.Forms.Application.Current.Resources["BoldTextStyle"]
            };
            // Seeds SelectedLanguage from the current global language before the binding is made,
            // so the picker opens on that value.
            SelectedLanguage = IxsaZa.Globals.Variables.Language.GetDescription();
            var picker = new MyPicker
            {
                ItemsSource = Languages,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 3, 0, 3),
            };
            // The binding path resolves against the popup page's BindingContext, which is set to
            // this page further down.
            picker.SetBinding(MyPicker.SelectedItemProperty, "SelectedLanguage");
            var pickerLanguageView = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0),
                Spacing = 0,
                Children =
                {
                    languageSelect,
                    picker
                }
            };
            //set font
            var fontSelect = new Label
            {
                Text = AppResources.Font,
                Style = (Style)Xamarin.Forms.Application.Current.Resources["BoldTextStyle"]
            };
            // Like the language picker, the font picker is seeded from the current global font
            // before its binding is set.
            SelectedFont = IxsaZa.Globals.Variables.SystemFont.GetDescription();
            var pickerSystemFont = new MyPicker
            {
                ItemsSource = SystemFont,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 3, 0, 3),
            };
            pickerSystemFont.SetBinding(MyPicker.SelectedItemProperty, "SelectedFont");
            var fontSystemView = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0),
                Spacing = 0,
                Children =
                {
                    fontSelect,
                    pickerSystemFont
                }
            };
            var languageSystem = new StackLayout
            {
                Padding = new Thickness(10, 5, 10, 5),
                Children =
                {
                    pickerLanguageView,fontSystemView
                }
            };
            var btnCancel = new MyButton
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["CancelButton"]
            };
            // Cancel closes the popup without saving, so any picker changes stay only in the
            // page's bound properties.
            btnCancel.Clicked += async (sd, er) =>
            {
                Unfocus();
                await PopupNavigation.Instance.PopAsync();
            };
            var btnOk = new MyButton
            {
                Text = AppResources.OK,
                Style = (Style)Xamarin.Forms.Application.Current.Resources["OkButton"]
            };
            // The save is awaited before popping, so the popup stays open until
            // SaveLanguageAndFont finishes.
            btnOk.Clicked += async (sd, er) =>
            {         
                await SaveLanguageAndFont();
                await PopupNavigation.Instance.PopAsync();
            };
            var horizontalLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Padding = 10,

                Children =
                {
                    btnCancel,btnOk
                }
            };
            var layout = new StackLayout
            {
                Children =
                {
                     titleLanguageView, line1, languageSystem,line2,horizontalLayout
                }

            };
            var popupLayout = new Frame
            {
                Content = layout,
                BackgroundColor = Color.White,
                WidthRequest = 360,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Padding = 0,
                CornerRadius = 5
            };
            // BindingContext = this lets both picker bindings reach SelectedLanguage and
            // SelectedFont. Turning off close-on-background-tap means the popup can only be left
            // through Cancel or OK.
            var page = new PopupPage
            {
                Content = popupLayout,
                Padding = new Thickness(20),
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false
            };
            // Clears the shared Variables.IsTappedPage flag whenever the popup goes away,
            // whichever button closed it.
            page.Disappearing += (sd, er) =>
            {
                Variables.IsTappedPage = false;
            };
            await PopupNavigation.Instance.PushAsync(page);
        }
    }
}

/*
 * Builds a popup page that previews an image file at a width set by the configured Bluetooth paper
 * size, with Close and Print buttons below it. Print sends the image path through MessagingCenter
 * under the message "print", with this page as sender, and leaves the printing to whichever
 * subscriber handles it. Both buttons then pop the popup. Tapping the background does not close
 * it.
 */
using System;

using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using IxsaZa.Globals;
using IxsaZa.Models;

namespace IxsaZa.Controls
{
    public class PopupPrintPreview : PopupPage
    {
        public PopupPrintPreview(string imgPath, SaleVoucherSync saleVoucher)
        {
            // A null path returns before any view is built, so Content stays unset and the
            // background-click setting at the end is not applied.
            if (imgPath == null)
            {
                return;
            }
            
            var header_view = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 5,
                Children =
                {
                    new Label
                    {
                        Text = "Print Preview",
                        FontSize = 18,
                        Style = (Style)Application.Current.Resources["BoldTextStyle"],
                        HorizontalOptions = LayoutOptions.Start
                    }
                },
                BackgroundColor = Color.White
            };

            var paperWidth = 0;
            // Maps the paper size to a preview width in device-independent units: 80 mm gives 302
            // and 58 mm gives 219. Any other value falls back to the 80 mm width.
            switch (Variables.PrintPaperWidth)
            {
                case Variables.BluetoothPaperSize.mm80:
                    paperWidth = 302;
                    break;
                case Variables.BluetoothPaperSize.mm58:
                    paperWidth = 219;
                    break;
                default:
                    paperWidth = 302;
                    break;
            }

            // Height comes from Variables.PrintImageHeight. AspectFill scales the image to cover
            // the whole box and crops whatever overflows.
            var img = new Image()
            {
                WidthRequest = paperWidth,
                HeightRequest = Variables.PrintImageHeight,
                Aspect = Aspect.AspectFill,
                Source = ImageSource.FromFile(imgPath),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0,5,0,5)
            };
            // The scroll view lets a preview taller than the available space be scrolled instead
            // of pushing the buttons off screen.
            var voucherDetailView = new ScrollView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout()
                {
                    Children = {img},
                    BackgroundColor = Color.White,
                    Padding = 15,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                }   
            };

            MyButton closeButton = new MyButton()
            {
                Style = (Style)Application.Current.Resources["CloseButton"]
            };

            closeButton.Clicked += async (sd, er) =>
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            };

            MyButton printButton = new MyButton()
            {
                Text = "Print",
                Style = (Style)Application.Current.Resources["ButtonStyle"],
                BackgroundColor = (Color)Application.Current.Resources["ColorPrimary"]
            };

            printButton.Clicked += async (sd, er) =>
            {
                // MessagingCenter delivers to subscribers before Send returns, so they get the
                // path while the preview is still on the popup stack.
                MessagingCenter.Send<PopupPrintPreview, string>(this, "print", imgPath);
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            };

            var buttonLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    closeButton,
                    printButton
                }
            };

            // With only X proportional, an X of 1 aligns the button row's right edge with the
            // right side of the bottom bar. A width and height of -1 let the row take its own
            // size.
            AbsoluteLayout.SetLayoutFlags(buttonLayout, AbsoluteLayoutFlags.XProportional);
            AbsoluteLayout.SetLayoutBounds(buttonLayout, new Rectangle(1, -1, -1, -1));

            var BottomView = new AbsoluteLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Padding = 5,
                Children = { buttonLayout },
                BackgroundColor = Color.White,
            };

            Content = new Frame
            {
                Content = new StackLayout()
                {
                    Children = { header_view, voucherDetailView, BottomView }
                },
                BackgroundColor = Color.DarkGray,
                Margin = 10,
                Padding = new Thickness(0)
            };

            // Only the Close or Print button dismisses the preview.
            CloseWhenBackgroundIsClicked = false;
        }
    }
}

/*
 * Builds in code the item template for a product list on the sales page, where each item shows a
 * styled name, a barcode and a price followed by a fixed "Ks" label inside a rounded frame. Styles
 * and colours come from a resource lookup that checks the page first, then the application. Text
 * bindings resolve against each item's binding context, while the price format binds to a shared
 * Options object.
 */
using IxsaZa.Controls;
using IxsaZa.Globals;
using IxsaZa.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxsaZa.Views
{
    public partial class SalesPage : ContentPage
    {
        /// <summary>
        /// Page resources take priority over application resources, and null is returned when
        /// neither holds the key, so each caller's cast decides what a missing key does.
        /// </summary>
        private object LookupResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        /// <summary>
        /// The factory lambda runs for each item the list realizes, so every item gets its own set
        /// of views.
        /// </summary>
        private DataTemplate CreateProductItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // A missing TextStyle gives null through the as cast, which leaves the label on
                // its default style.
                var itemNameLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Style = LookupResource("TextStyle") as Style,
                    VerticalOptions = LayoutOptions.Center
                };
                itemNameLabel.SetBinding(Label.TextProperty, "itemname");

                var barcodeLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Color.Black
                };
                barcodeLabel.SetBinding(Label.TextProperty, "product_barcode");

                var priceLabel = new NumericLabel
                {
                    HorizontalTextAlignment = TextAlignment.End,
                    TextColor = Color.Black
                };
                // The format string binds to Options.options rather than the item, so changing
                // SpDecFormat there reformats every price, while the number itself comes from the
                // item's price.
                priceLabel.SetBinding(NumericLabel.FormatStringProperty, new Binding("SpDecFormat", source: Options.options));
                priceLabel.SetBinding(NumericLabel.NumberValueProperty, "price");

                var currencyLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.End,
                    Text = "Ks",
                    TextColor = Color.Black
                };

                // EndAndExpand pushes the price and currency to the right end of the row, after
                // the barcode.
                var priceLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Orientation = StackOrientation.Horizontal
                };
                priceLayout.Children.Add(priceLabel);
                priceLayout.Children.Add(currencyLabel);

                var detailLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                detailLayout.Children.Add(barcodeLabel);
                detailLayout.Children.Add(priceLayout);

                var contentLayout = new StackLayout
                {
                    Padding = new Thickness(5)
                };
                contentLayout.Children.Add(itemNameLabel);
                contentLayout.Children.Add(detailLayout);

                var frame = new Frame
                {
                    Padding = new Thickness(0),
                    BackgroundColor = (Color)LookupResource("HfColor"),
                    CornerRadius = 5f,
                    HasShadow = false,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    WidthRequest = 400d,
                    Content = contentLayout
                };

                var rootLayout = new StackLayout
                {
                    Padding = new Thickness(5, 5, 0, 0),
                    Spacing = 0
                };
                rootLayout.Children.Add(frame);

                return rootLayout;
            });
        }
    }
}

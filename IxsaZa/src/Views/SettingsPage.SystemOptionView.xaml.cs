/*
 * Builds a System Options screen in code and pushes it onto the navigation stack of the settings
 * page. The screen stacks four white sections on a grey scrolling background. Some rows show an
 * image bound to a flag on Options.options through ImageConverter. Other rows show text bound to
 * properties of this SettingsPage, which the pushed page takes as its BindingContext. No gesture
 * or input handler is attached, so the rows only display values; the one piece of shared state
 * touched is Variables.IsTappedPage, which is cleared when the pushed page disappears.
 */
using IxsaZa.Converters;
using IxsaZa.Globals;
using IxsaZa.Resources;
using Xamarin.Forms;

namespace IxsaZa.Views
{
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// Builds a fresh control tree on every call, so nothing from an earlier call is reused.
        /// Because the method is async void, callers cannot await the push or observe its
        /// exceptions, and control returns to them at the first await.
        /// </summary>
        private async void InitializeSystemOptionView()
        {
            // Each separator is its own BoxView because a Xamarin.Forms view can have only one
            // parent. Reusing one instance in several places would move it rather than draw it
            // again. Each separator below is placed once, between two rows of the same section.
            var sprLine = new BoxView { Style = (Style)Resources["line"] };
            var sprLine2 = new BoxView { Style = (Style)Resources["line"] };
            var sprLine3 = new BoxView { Style = (Style)Resources["line"] };
            var sprLine5 = new BoxView { Style = (Style)Resources["line"] };
            var sprLine6 = new BoxView { Style = (Style)Resources["line"] };
            var sprLine7 = new BoxView { Style = (Style)Resources["line"] };
            var sprLine8 = new BoxView { Style = (Style)Resources["line"] };
            var sprLine10 = new BoxView { Style = (Style)Resources["line"] };
            var sprLine11 = new BoxView { Style = (Style)Resources["line"] };
            var sprLine12 = new BoxView { Style = (Style)Resources["line"] };
            var lblUseDiscount = new Label { Style = (Style)Resources["lblTextStyle"], Text = AppResources.UseDiscount };
            var lblUseSpTax = new Label { Style = (Style)Resources["lblTextStyle"], Text = AppResources.UseSaleTax };
            var lblUseIg = new Label { Style = (Style)Resources["lblTextStyle"], Text = AppResources.UseItemGroups };
            var lblUseSig = new Label { Style = (Style)Resources["lblTextStyle"], Text = AppResources.UseSubItemGroups };
            var imgUseDiscount = new Image { Style = (Style)Resources["image"] };
            // The binding names Options.options as its source, so it ignores the page
            // BindingContext. ImageConverter turns the bound flag value into the image shown. If
            // the source raises change notifications, the image follows the flag while the page is
            // open.
            imgUseDiscount.SetBinding(Image.SourceProperty, new Binding("IsSpDis", converter: new ImageConverter(), source: Options.options));
            var imgUseSpTax = new Image { Style = (Style)Resources["image"] };
            imgUseSpTax.SetBinding(Image.SourceProperty, new Binding("IsSpTax", converter: new ImageConverter(), source: Options.options));
            var imgUseIgp = new Image { Style = (Style)Resources["image"] };
            imgUseIgp.SetBinding(Image.SourceProperty, new Binding("IsDisIg", converter: new ImageConverter(), source: Options.options));
            var imgUseSig = new Image { Style = (Style)Resources["image"] };
            imgUseSig.SetBinding(Image.SourceProperty, new Binding("IsDisSg", converter: new ImageConverter(), source: Options.options));
            
            // Each row pairs a caption on the left with its indicator, laid out by the shared
            // slSystemOptView style.
            var slUseDiscount = new StackLayout { Style = (Style)Resources["slSystemOptView"], 
                Children = { lblUseDiscount, imgUseDiscount } };
            var slUseSpTax = new StackLayout { Style = (Style)Resources["slSystemOptView"], 
                Children = { lblUseSpTax, imgUseSpTax } };
            var slUseIg = new StackLayout { Style = (Style)Resources["slSystemOptView"], 
                Children = { lblUseIg, imgUseIgp } };
            var slUseSig = new StackLayout { Style = (Style)Resources["slSystemOptView"], 
                Children = { lblUseSig, imgUseSig } };
            // First section, with four rows. Its 30-unit bottom margin leaves a gap where the grey
            // scroll background shows through, separating it from the next section. Separators go
            // only between rows, so no line follows the last row.
            var slSystem = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 30),
                Children = {
                    slUseDiscount, sprLine, slUseSpTax, sprLine2, slUseIg, 
                    sprLine3, slUseSig
                    }
            };

            // The sale section repeats the caption-plus-bound-image pattern for five flags.
            // Variable names do not always match the bound property: for example, imgCmbPerIqd
            // shows IsSaIqd beside the increase-quantity caption.
            var lblUseCust = new Label { Style = (Style)Resources["lblTextStyle"], Text = AppResources.UseCustomer };
            var lblUseSalePerson = new Label { Style = (Style)Resources["lblTextStyle"], Text = AppResources.UseSalePerson };
            var lblIncreasQty = new Label { Style = (Style)Resources["lblTextStyle"], Text = AppResources.IncreaseQuantity };
            var lblLockSI = new Label { Style = (Style)Resources["lblTextStyle"], Text = AppResources.LockSaleInvoiceAfterPrint };
            var lblPrtInvoice = new Label { Style = (Style)Resources["lblTextStyle"], Text = AppResources.PrintInvoiceAfterCashReceipting };
            var imgUseCust = new Image { Style = (Style)Resources["image"] };
            imgUseCust.SetBinding(Image.SourceProperty, new Binding("IsSaCus", converter: new ImageConverter(), source: Options.options));
            var imgUseSalePer = new Image { Style = (Style)Resources["image"] };
            imgUseSalePer.SetBinding(Image.SourceProperty, new Binding("IsSaPer", converter: new ImageConverter(), source: Options.options));
            var imgCmbPerIqd = new Image { Style = (Style)Resources["image"] };
            imgCmbPerIqd.SetBinding(Image.SourceProperty, new Binding("IsSaIqd", converter: new ImageConverter(), source: Options.options));
            var imgLockSi = new Image { Style = (Style)Resources["image"] };
            imgLockSi.SetBinding(Image.SourceProperty, new Binding("IsSvPl", converter: new ImageConverter(), source: Options.options));
            var imgShowPrt = new Image { Style = (Style)Resources["image"] };
            imgShowPrt.SetBinding(Image.SourceProperty, new Binding("IsSvPs", converter: new ImageConverter(), source: Options.options));
            
            var slUseCust = new StackLayout { Style = (Style)Resources["slSystemOptView"], 
                Children = { lblUseCust, imgUseCust } };
            var slUseSalePer = new StackLayout { Style = (Style)Resources["slSystemOptView"], 
                Children = { lblUseSalePerson, imgUseSalePer } };
            var slIncQty = new StackLayout { Style = (Style)Resources["slSystemOptView"], 
                Children = { lblIncreasQty, imgCmbPerIqd } };
            var slLockSI = new StackLayout { Style = (Style)Resources["slSystemOptView"], 
                Children = { lblLockSI, imgLockSi } };
            var slShowPrt = new StackLayout { Style = (Style)Resources["slSystemOptView"], 
                Children = { lblPrtInvoice, imgShowPrt } };
            var slSale = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 30),
                Children = {
                    slUseCust, sprLine5, slUseSalePer, sprLine6, slIncQty, 
                    sprLine7, slLockSI, sprLine8, slShowPrt
                    }
            };

            // The text rows below show values instead of images.
            var lblDisType = new Label { Style = (Style)Resources["lblTextStyle"], Text = AppResources.DiscountType };
            var lblDecDis = new Label { Style = (Style)Resources["lblTextStyle"], Text = AppResources.DiscountDecimalPlace };
            var lblDecQty = new Label { Style = (Style)Resources["lblTextStyle"], Text = AppResources.QuantityDecimalPlace };
            var lblDecSpPrice = new Label { Style = (Style)Resources["lblTextStyle"], Text = AppResources.SalePriceDecimalPlace };
            var lblDecTax = new Label { Style = (Style)Resources["lblTextStyle"], Text = AppResources.TaxDecimalPlace };
            // EndAndExpand pushes the value to the right edge of its row. The discount-type value
            // keeps a 7-unit right margin, while each decimal-place value keeps 13.
            var lblDisTypeValue = new Label { Style = (Style)Resources["lblTextStyle"], HorizontalOptions = LayoutOptions.EndAndExpand, Margin = new Thickness(0, 0, 7, 0) };
            var lblDisDecPlace = new Label { Style = (Style)Resources["lblTextStyle"], HorizontalOptions = LayoutOptions.EndAndExpand, Margin = new Thickness(0, 0, 13, 0) };
            var lblQtyDecPlace = new Label { Style = (Style)Resources["lblTextStyle"], HorizontalOptions = LayoutOptions.EndAndExpand, Margin = new Thickness(0, 0, 13, 0) };
            var lblSpDecPlace = new Label { Style = (Style)Resources["lblTextStyle"], HorizontalOptions = LayoutOptions.EndAndExpand, Margin = new Thickness(0, 0, 13, 0) };
            var lblTaxDecPlace = new Label { Style = (Style)Resources["lblTextStyle"], HorizontalOptions = LayoutOptions.EndAndExpand, Margin = new Thickness(0, 0, 13, 0) };
            // These bindings give no source, so they resolve against the inherited BindingContext,
            // which is set to this SettingsPage on the pushed page further down. DisType and the
            // four decimal-place properties must therefore be readable on SettingsPage, or the
            // value labels show nothing.
            lblDisTypeValue.SetBinding(Label.TextProperty, "DisType");
            lblDisDecPlace.SetBinding(Label.TextProperty, "DisDecPlace");
            lblQtyDecPlace.SetBinding(Label.TextProperty, "QtyDecPlace");
            lblSpDecPlace.SetBinding(Label.TextProperty, "SpDecPlace");
            lblTaxDecPlace.SetBinding(Label.TextProperty, "TaxDecPlace");

            // Text rows fix HeightRequest at 35, while image rows take their height from the style
            // and their content.
            var slDisType = new StackLayout
            {
                Style = (Style)Resources["slSystemOptView"],
                Children = { lblDisType, lblDisTypeValue },
                HeightRequest = 35
            };
            // The discount section holds only the discount-type row, so it needs no separator. It
            // keeps the same 30-unit bottom gap as the sections above.
            var slDiscount = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 30),
                Children = { slDisType }
            };
            var slDecDis = new StackLayout
            {
                Style = (Style)Resources["slSystemOptView"], Children = 
                { lblDecDis, lblDisDecPlace },
                HeightRequest = 35
            };
            var slDecQty = new StackLayout
            {
                Style = (Style)Resources["slSystemOptView"],
                Children = { lblDecQty, lblQtyDecPlace },
                HeightRequest = 35
            };
            var slSpDecPlace = new StackLayout
            {
                Style = (Style)Resources["slSystemOptView"],
                Children = { lblDecSpPrice, lblSpDecPlace },
                HeightRequest = 35
            };
            var slDecTax = new StackLayout
            {
                Style = (Style)Resources["slSystemOptView"],
                Children = { lblDecTax, lblTaxDecPlace },
                HeightRequest = 35
            };

            // The last section has no bottom margin, so the scroll content ends right after the
            // tax row.
            var slSetting = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    slDecDis, sprLine10, slDecQty, sprLine11, slSpDecPlace,
                    sprLine12, slDecTax
                    }
            };

            // The ScrollView lets the fourteen rows (4 + 5 + 1 + 4) scroll when they are taller
            // than the screen. The inner stack's #F5F5F5 background fills the 30-unit gaps between
            // the white sections.
            var scrollView = new ScrollView
            {
                Content = new StackLayout
                {
                    Children = { slSystem, slSale, slDiscount, slSetting },
                    Padding = 0,
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.FromHex("#F5F5F5")
                }
            };
            // The page is created here rather than declared in XAML. Setting its BindingContext to
            // this SettingsPage lets that context flow down to every child without its own source,
            // which is what feeds the value labels.
            var temContentPage = new ContentPage
            {
                Title = AppResources.SystemOptions,
                Content = scrollView,
                BindingContext = this
            };
            // Disappearing fires when this page is popped and also when another page is pushed
            // over it. Either way, IsTappedPage is set back to false.
            temContentPage.Disappearing += (sd, er) =>
            {
                Variables.IsTappedPage = false;
            };
            // Navigation belongs to this SettingsPage, so the new page goes on the same stack that
            // hosts it. The awaited task finishes when the push completes.
            await Navigation.PushAsync(temContentPage);
        }
    }
}

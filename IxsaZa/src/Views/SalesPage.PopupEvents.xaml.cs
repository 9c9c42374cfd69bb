/*
 * Wires up the popups that SalesPage opens. While the voucher detail popup is shown, the page
 * listens for its data changes and for "PaymentClick" messages. On close, the popup's data is
 * copied into vd and both listeners are removed. The print preview popup works the same way with a
 * "print" message, whose text is passed to Print. Each Appearing handler must be paired with its
 * Disappearing handler, since the subscriptions are keyed on the popup page.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;



using System.Net.Http;
using System.Xml.Serialization;
using Newtonsoft.Json;


using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using IxsaZa.Models;
using IxsaZa.Controls;
using static IxsaZa.Controls.ClearEntry;
using IxsaZa.ViewModels;
using Plugin.Messaging;

namespace IxsaZa.Views
{
    public partial class SalesPage : ContentPage
    {
        /// <summary>
        /// The async void wrapper lets a void command callback await InitializeCommand.
        /// </summary>
        private async void ExecuteInitializeCommand(Object parameter)
        {
            await InitializeCommand(parameter);
        }

        private void OnSearchAction(ActionType action)
        {
            // After the search box is cleared, focus goes back to it so typing can continue.
            if (action == ActionType.Clear)
            {
                sbSearch.Focus();
            }
        }

        private async void VoucherDetailPopup_Appearing(PopupPage page, Object sd, EventArgs er)
        {
            // Attached on every appearing and detached on disappearing, so repeated opens don't
            // stack handlers.
            popup.OnDataChanged += Popup_DataChanged;
            // With a null source, PaymentClick from any sender reaches Payment_Clicked, which is
            // called with null event args.
            MessagingCenter.Subscribe<object>(
                page,
                "PaymentClick",
                (obj) => Payment_Clicked(obj, null),
                null);

            await Task.Delay(100);
        }

        private void VoucherDetailPopup_Disappearing(PopupPage page, Object sd, EventArgs er)
        {
            // Copies the popup's data before detaching, so edits made in the popup survive the
            // close.
            vd.Data = popup.Data;
            popup.OnDataChanged -= Popup_DataChanged;
            MessagingCenter.Unsubscribe<object>(page, "PaymentClick");
        }

        private void Popup_DataChanged(string type, object obj)
        {
            OnDetailDataChanged(this, type, obj);
        }

        private async void PrintPreviewPopup_Appearing(IxsaZa.Controls.PopupPrintPreview page, Object sd, EventArgs er)
        {
            MessagingCenter.Subscribe<IxsaZa.Controls.PopupPrintPreview, string>(
                page,
                "print",
                PrintPreview_Print,
                null);

            await Task.Delay(100);
        }

        /// <summary>
        /// Must be async void to fit the void MessagingCenter callback.
        /// </summary>
        private async void PrintPreview_Print(IxsaZa.Controls.PopupPrintPreview page, string obj)
        {
             await Print(obj);
        }

        private void PrintPreviewPopup_Disappearing(IxsaZa.Controls.PopupPrintPreview page, Object sd, EventArgs er)
        {
            MessagingCenter.Unsubscribe<IxsaZa.Controls.PopupPrintPreview, string>(page, "print");
        }
    }
}

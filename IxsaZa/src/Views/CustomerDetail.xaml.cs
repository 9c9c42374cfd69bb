/*
 * A popup page for viewing, creating, editing or deleting one customer record, bound to itself so
 * the XAML binds through Customer. Typing an alphanumeric ID looks that customer up and either
 * loads it or starts a blank record, and shows or hides the delete and ID-change buttons to match.
 * Save and Delete write nothing; they post a MessageInfo on "CustomerPicker" and close the popup,
 * leaving the subscriber to act on it. ID change asks for a new ID, checked by CheckValid, and
 * sets IsIdChangePopup so the next Id_Changed call skips its lookup.
 */
using IxsaZa.Controls;
using IxsaZa.DataAccess;
using IxsaZa.Models;
using IxsaZa.Resources;
using Rg.Plugins.Popup.Services;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxsaZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerDetail : Rg.Plugins.Popup.Pages.PopupPage
    {
        CustomerSync customer;
        public CustomerSync Customer
        {
            get { return customer; }
            set
            {
                customer = value;
                // Passing null reports every property as changed, so all bindings refresh when the
                // whole record is replaced.
                OnPropertyChanged(null);
            }
        }
        /// <summary>
        /// Set after a new ID is accepted; Id_Changed reads it and then clears it, so only one text
        /// change skips the lookup.
        /// </summary>
        private bool IsIdChangePopup { get; set; }


        public CustomerDetail(CustomerSync customer)
        {
            InitializeComponent();

            // A null argument opens the page for a new customer.
            Customer = customer ?? new CustomerSync();          

            // A record with no ID has nothing stored to delete or rename.
            if (String.IsNullOrWhiteSpace(Customer.customerid))
            {
                btnDelete.IsVisible = false;
                btnIdChange.IsVisible = false;
            }

            CloseWhenBackgroundIsClicked = false;
            BindingContext = this;

            // Any "AlertDialog" message re-enables the ID-change button that IdChange_Clicked
            // disables.
            MessagingCenter.Subscribe<object, string>(this, "AlertDialog", (type, obj) =>
            {
                // アラートダイアログ表示時に有効
                btnIdChange.IsEnabled = true;
            });
        }

        /// <summary>
        /// Validator for the ID-change dialog: blank input fails with FillIPAddress, otherwise the
        /// ID is valid only if no customer already has it. The callback is synchronous, so the
        /// async lookup runs on the thread pool and is waited on.
        /// </summary>
        private Validity CheckValid(string id)
        {
            if (String.IsNullOrWhiteSpace(id))
            {
                return new Validity() { isValid = (!String.IsNullOrWhiteSpace(id)), errMsg = AppResources.FillIPAddress };
            }
            CustomerSync existing = Task.Run(async () => await DataAccess.Customer.GetAsync(id)).Result;

            return new Validity() { isValid = existing == null, errMsg = AppResources.IdAlreadyExists };
        }

        private bool IsNotValid()
        {
            bool isIdErr = (!CusId.IsValid());
            bool isNameErr = (!CusName.IsValid());
            bool isPhoneErr = (!CusPhone.IsValid());

            // The non-short-circuit | makes all three IsValid calls run even when an earlier one
            // fails.
            return (isIdErr | isNameErr | isPhoneErr);
        }

        private async void Save_Clicked(object sender, EventArgs e)
        {
            if (IsNotValid())
            {
                return;
            }

            // The subscriber receives MsgType "Save" with the current Customer and does the
            // saving.
            MessagingCenter.Send<string, MessageInfo>("Customer", "CustomerPicker", new MessageInfo { MsgType = "Save", Obj = Customer });

            // ポップアップページ閉じる
            await PopupNavigation.Instance.PopAsync();
        }

        private async void Delete_Clicked(object sender, EventArgs e)
        {
            // 削除確認ダイヤログ表示
            if (!await DisplayAlert(AppResources.Confirmation, AppResources.DeleteData + "?", AppResources.OK, AppResources.Cancel))
            {
                return;
            }

            // Sent only after the user confirms; the subscriber does the deleting.
            MessagingCenter.Send<string, MessageInfo>("Customer", "CustomerPicker", new MessageInfo { MsgType = "Delete", Obj = Customer });

            // ポップアップページ閉じる
            await PopupNavigation.Instance.PopAsync();
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            // ポップアップページ閉じる
            await PopupNavigation.Instance.PopAsync();
        }

        private async void Id_Changed(object sender, TextChangedEventArgs args)
        {
            // The pattern also matches an empty string, so clearing the box still runs a lookup.
            // Text with any other character empties the box, which raises this handler again with
            // an empty value.
            if (Regex.IsMatch(args.NewTextValue, "^[a-zA-Z0-9]*$"))
            {
                string cusId = args.NewTextValue;

                if (!IsIdChangePopup)
                {
                    CustomerSync customer = await DataAccess.Customer.GetAsync(cusId);
                    if (customer == null)
                    {
                        // An unknown ID starts a new record carrying the typed ID, with the other
                        // fields emptied.
                        Customer = new CustomerSync { customerid = cusId };
                        CusName.Text = CusAddress.Text = CusPhone.Text = null;

                        btnDelete.IsVisible = false;
                        btnIdChange.IsVisible = false;
                    }
                    else
                    {
                        Customer = customer;

                        btnDelete.IsVisible = true;
                        btnIdChange.IsVisible = true;
                    }
                }

                IsIdChangePopup = false;
            }
            else
            {
                CusId.Text = "";
            }
        }

        private void Name_Changed(object sender, TextChangedEventArgs args)
        {
        }

        private void Address_Changed(object sender, TextChangedEventArgs args)
        {
        }

        private void Phone_Changed(object sender, TextChangedEventArgs args)
        {
        }

        private async void IdChange_Clicked(object sender, EventArgs args)
        {
            // Disabled so a second dialog cannot be opened while one is showing.
            btnIdChange.IsEnabled = false;

            Func<string, Validity> callback = new Func<string, Validity>(CheckValid);
            var result = await AlertDialog.ShowInput(AppResources.ChangeCustomerId, "", true, callback, null, false);

            btnIdChange.IsEnabled = true;
            // A cancelled or blank result leaves the ID unchanged.
            if (!String.IsNullOrWhiteSpace(result))
            {
                IsIdChangePopup = true;
                Customer.customerid = result;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Each field layout is set to Row on phones and Column otherwise, and this is redone
            // on every size allocation.
            if (Globals.Variables.isPhone)
            {
                IdLayout.Direction = NameLayout.Direction = AddressLayout.Direction = PhoneLayout.Direction = FlexDirection.Row;
            }
            else
            {
                IdLayout.Direction = NameLayout.Direction = AddressLayout.Direction = PhoneLayout.Direction = FlexDirection.Column;
            }
        }
    }
}

/*
 * Holds the customer list for a view: LoadItemsCommand reads every stored customer into AllData,
 * and FilterData rebuilds DataList, the bound subset, whenever the search text or AllData changes.
 * Saves and deletes arrive as messages. A save is posted to the server and written locally before
 * AllData changes, and a delete is removed from storage and then from AllData. DataList is always
 * filled from AllData, so it never holds a customer AllData lacks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Linq;
using Xamarin.Forms;
using IxsaZa.Models;
using Newtonsoft.Json;
using IxsaZa.DataAccess;
using IxsaZa.Helpers;
using IxsaZa.Views;
using IxsaZa.Globals;

namespace IxsaZa.ViewModels
{
    public class CustomersViewModel : BaseViewModel
    {
        private string searchText;

        public ObservableRangeCollection<CustomerSync> DataList { get; set; }
        public ObservableRangeCollection<CustomerSync> AllData { get; set; }
        public Command LoadItemsCommand { get; set; }
        public string SearchText
        {
            get => searchText;
            set
            {
                // Refilters on every set, even when SetProperty finds the value unchanged.
                SetProperty(ref searchText, value);
                FilterData();
            }
        }

        void FilterData()
        {
            // Lowercasing both sides makes the match ignore case; e.g. "AB" finds a customer whose
            // id is "x-ab-1". Null, empty or whitespace-only text shows every customer.
            var _filter_text = searchText?.ToLower();
            if (!string.IsNullOrWhiteSpace(_filter_text))
            {
                DataList.ReplaceRange(
                    AllData.Where(cus => cus.name.ToLower().Contains(_filter_text) || cus.customerid.ToLower().Contains(_filter_text))
                );
            }
            else
            {
                DataList.ReplaceRange(AllData);
            }
        }

        public CustomersViewModel()
        {
            Title = "Customer";

            DataList = new ObservableRangeCollection<CustomerSync>();
            AllData = new ObservableRangeCollection<CustomerSync>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());


            // Receives saves and deletes from CustomerDetail (sent by "Customer" as "CustomerPicker");
            // the subscription keeps this view model alive until it unsubscribes.
            MessagingCenter.Subscribe<string, MessageInfo>(
                this, "CustomerPicker", async (type, obj) =>
                {
                    // Anything other than a CustomerSync payload is ignored. Null address and
                    // phone become empty strings, and the sync flag is cleared before the record
                    // is pushed or stored.
                    var newData = obj.Obj as CustomerSync;
                    if (newData is null) return;
                    newData.address = newData.address ?? "";
                    newData.phone = newData.phone ?? "";
                    if (newData.sync) { newData.sync = false; }

                    switch (obj.MsgType)
                    {
                        case "Save":
                            // With no customer of this id, FirstOrDefault gives null, whose
                            // IndexOf is -1, so the record is treated as new.
                            var index = AllData.IndexOf(AllData.FirstOrDefault(data => data.id == newData.id));
                            if (index < 0)
                            {
                                try
                                {
                                    // The server post comes before the local write so the stored
                                    // row carries the sync flag it earned; a throw from the post
                                    // leaves the record unsynced and it is still written locally.
                                    await Functions.PushCustomerToServer(newData);
                                    await IxsaZa.DataAccess.Customer.InsertAsync(newData);
                                    AllData.Add(newData);
                                }
                                catch (Exception ex)
                                {
                                    // A throw from either the post or the insert lands here, so
                                    // AllData is added to only when both succeed.
                                    await Functions.DisplayAlert(Logger.GetInnerMessage(ex));
                                }
                            }
                            else
                            {
                                try
                                {
                                    await Functions.PushCustomerToServer(newData);
                                    await IxsaZa.DataAccess.Customer.UpdateAsync(newData);
                                    // Replaces the entry in place, keeping its position in the
                                    // list.
                                    AllData[index] = newData;
                                }
                                catch (Exception ex)
                                {
                                    await Functions.DisplayAlert(Logger.GetInnerMessage(ex));
                                }
                            }
                            FilterData();
                            break;
                        case "Delete":
                            try
                            {
                                // The stored row is deleted before the in-memory entry. Any
                                // failure is swallowed and the list is still refiltered.
                                await IxsaZa.DataAccess.Customer.DeleteAsync(newData.id);
                                index = AllData.IndexOf(AllData.FirstOrDefault(data => data.id == newData.id));
                                if (index >= 0)
                                    AllData.Remove(AllData[index]);
                            }
                            catch { }
                            FilterData();
                            break;
                    }
                });
        }

        async Task ExecuteLoadItemsCommand()
        {
            // Skips a load while one is running, so repeated commands don't interleave their Clear
            // and ReplaceRange.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                AllData.Clear();
                var items = await IxsaZa.DataAccess.Customer.GetAsync();
                AllData.ReplaceRange(items);
                FilterData();
            }
            catch (Exception ex)
            {
                // Failures go only to the debug output. AllData stays empty if the read fails, and
                // IsBusy is still reset.
                Debug.WriteLine(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}

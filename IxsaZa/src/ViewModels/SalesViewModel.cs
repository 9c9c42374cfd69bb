/*
 * Backs a sales screen by loading items, item groups, subgroups and price types through
 * DataAccess, and by exposing a filtered, priced item list in DataItemList for display. FilterData
 * builds that list from the cached collections AllDataItem, AllDataItemSubGroupList and
 * AllDataItemMultiBarcode, so it returns only what has been loaded into them so far. The
 * constructor starts GetData without awaiting it, and LoadItemsCommand fills the item caches
 * before filtering. Setting SearchText refilters at once, but changing the selected group,
 * subgroup or price type does not. A "SaleVoucher" message subscription saves, deletes or updates
 * the lock state of vouchers, one message at a time under a shared semaphore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using IxsaZa.Models;
using IxsaZa.Globals;
using IxsaZa.Helpers;
using IxsaZa.Services;

namespace IxsaZa.ViewModels
{
    public class SalesViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved from DependencyService in the constructor; its finish callback is set there to
        /// an empty action.
        /// </summary>
        public IAudioPlayerService AudioPlayer;
        Command secondaryToolbarCommand;
        Command<SwipeDirection> swipeCommand;
        string searchText;
        bool showPayment;
        bool showDetail;
        bool showPrev;
        bool showNext;
        bool showDelete;
        bool showUnlock;
        bool showLock;
        bool showPrint;
        bool showPreview;
        bool isnewvoucher;
        ItemGroup selectedItemGroup;
        ItemSubGroup selectedItemSubGroup;
        PriceType selectedPriceType;
        /// <summary>
        /// Items as shown to the view, rebuilt wholesale by FilterData from the full item cache in
        /// AllDataItem.
        /// </summary>
        public ObservableRangeCollection<ItemListVir> DataItemList { get; set; }
        public ObservableRangeCollection<Item> AllDataItem { get; set; }
        public ObservableRangeCollection<ItemGroup> DataItemGroupList { get; set; }
        public ObservableRangeCollection<ItemSubGroup> AllDataItemSubGroupList { get; set; }
        public ObservableRangeCollection<ItemSubGroup> DataItemSubGroupList { get; set; }
        public ObservableRangeCollection<PriceType> DataPriceTypeList { get; set; }
        /// <summary>
        /// Alternate barcodes, each linking a product_barcode to another barcode; FilterData uses
        /// them to add extra rows for exact barcode matches.
        /// </summary>
        public List<ItemMultiBarcode> AllDataItemMultiBarcode { get; set; }
        public Command LoadItemsCommand { get; set; }
        public Command<SwipeDirection> SwipeCommand
        {
            get => swipeCommand;
            set => SetProperty(ref swipeCommand, value);
        }
        public Command SecondaryToolbarCommand
        {
            get => secondaryToolbarCommand;
            set
            {
                secondaryToolbarCommand = value;
                OnPropertyChanged(nameof(SecondaryToolbarCommand));
            }
        }
        public string SearchText
        {
            get { return searchText; }
            set
            {
                searchText = value;
                OnPropertyChanged(nameof(SearchText));
                // Each keystroke refilters with isBarcodeSearch left false, so barcodes match by
                // substring here, not by equality.
                FilterData();
            }
        }
        public bool ShowPayment
        {
            get => showPayment;
            set => SetProperty(ref showPayment, value);
        }
        public bool ShowDetail
        {
            get => showDetail;
            set => SetProperty(ref showDetail, value);
        }
        public bool ShowPrev
        {
            get => showPrev;
            set => SetProperty(ref showPrev, value);
        }
        public bool ShowNext
        {
            get => showNext;
            set => SetProperty(ref showNext, value);
        }
        public bool ShowDelete
        {
            get => showDelete;
            set => SetProperty(ref showDelete, value);
        }
        public bool ShowUnlock
        {
            get => showUnlock;
            set => SetProperty(ref showUnlock, value);
        }
        public bool ShowLock
        {
            get => showLock;
            set => SetProperty(ref showLock, value);
        }
        public bool ShowPrint
        {
            get => showPrint;
            set => SetProperty(ref showPrint, value);
        }
        public bool ShowPreview
        {
            get => showPreview;
            set => SetProperty(ref showPreview, value);
        }
        public bool IsNewVoucher
        {
            get => isnewvoucher;
            set => SetProperty(ref isnewvoucher, value);
        }
        public ItemGroup SelectedItemGroup
        {
            get => selectedItemGroup;
            set => SetProperty(ref selectedItemGroup, value);
        }
        public ItemSubGroup SelectedItemSubGroup
        {
            get => selectedItemSubGroup;
            set => SetProperty(ref selectedItemSubGroup, value);
        }
        public PriceType SelectedPriceType
        {
            get => selectedPriceType;
            set => SetProperty(ref selectedPriceType, value);
        }
        public SalesViewModel()
        {
            DataItemList = new ObservableRangeCollection<ItemListVir>();
            AllDataItem = new ObservableRangeCollection<Item>();
            DataItemGroupList = new ObservableRangeCollection<ItemGroup>();
            AllDataItemSubGroupList = new ObservableRangeCollection<ItemSubGroup>();
            DataItemSubGroupList = new ObservableRangeCollection<ItemSubGroup>();
            DataPriceTypeList = new ObservableRangeCollection<PriceType>();
            AllDataItemMultiBarcode = new List<ItemMultiBarcode>();

            LoadItemsCommand = new Command(
                async () => await ExecuteLoadItemsCommand());
            // Make sure we get the instance of the backround audio player
            AudioPlayer = DependencyService.Get<IAudioPlayerService>();
            AudioPlayer.OnFinishedPlaying = new Action(() =>            // Do this when we finish playing our music
            {
            });
            GetData();
            // Drops any earlier subscription this instance holds under the "SaleVoucher" key, so
            // the handler below is registered only once for it.
            MessagingCenter.Unsubscribe<object, MessageInfo>(this, "SaleVoucher");
            MessagingCenter.Subscribe<object, MessageInfo>(this, "SaleVoucher", async (type, obj) =>
            {
                // The payload arrives as a plain object and is cast to the voucher type, stamped
                // with the current user id and a short clock time such as "3:05 PM".
                var newData = obj.Obj as SaleVoucherSync;
                newData.userid = Variables.CurrentUser.userid;
                newData.invtime = DateTime.Now.ToString("h:mm tt");
                // Clearing sync marks the stored voucher as not yet synchronised after this local
                // change.
                if (newData != null && newData.sync)
                    newData.sync = false;
                // The shared semaphore serializes voucher writes with other users of
                // Variables.semaphore. Release runs in a finally block, so execution always
                // reaches Release below.
                await Variables.semaphore.WaitAsync();
                try
                {
                switch (obj.MsgType)
                {
                    case "Save":
                        List<SaleVoucherSync> lst = await DataAccess.SaleVoucher.GetAsync();
                        // IndexOf of the first voucher with the same voucherid is non-negative
                        // only when such a voucher is already stored, so an existing voucher is
                        // updated and a new one inserted.
                        if (lst.IndexOf(lst.FirstOrDefault(data => data.voucherid == newData.voucherid)) >= 0)
                        {
                            try
                            {
                                await DataAccess.SaleVoucher.UpdateAsync(newData);
                            }
                            catch (Exception ex)
                            {
                                DependencyService.Get<IToast>().LongAlert(ex.Message.ToString());
                            }
                        }
                        else
                        {
                            try
                            {
                                await DataAccess.SaleVoucher.InsertAsync(newData);
                                // Reset only after a successful insert, so a failed insert leaves
                                // IsNewVoucher unchanged.
                                IsNewVoucher = false;
                            }
                            catch (Exception ex)
                            {
                                DependencyService.Get<IToast>().LongAlert(ex.Message.ToString());
                            }
                        }
                        break;
                    case "Delete":
                        try
                        {
                            await DataAccess.SaleVoucher.DeleteAsync(newData.voucherid);
                        }
                        catch (Exception ex)
                        {
                            DependencyService.Get<IToast>().LongAlert(ex.Message.ToString());
                        }
                        break;
                    case "LockUnLock":
                        try
                        {
                            // Stores the voucher's lock state and print count rather than
                            // rewriting the whole record.
                            await DataAccess.SaleVoucher.UpdateLockUnLockAndPrintCount(newData);
                        }
                        catch (Exception ex)
                        {
                            DependencyService.Get<IToast>().LongAlert(ex.Message.ToString());
                        }
                        break;
                }
                }
                finally
                {
                Variables.semaphore.Release();
                }
            });
        }
        /// <summary>
        /// The IsBusy check drops a load request while another is running. Any exception is
        /// swallowed, and finally always resets IsBusy so later loads can run.
        /// </summary>
        async Task ExecuteLoadItemsCommand()
        {
            if (IsBusy)
                return;
            IsBusy = true;

            try
            {
                AllDataItem.Clear();
                var tArrItem = await DataAccess.Item.GetWithChildrenAsync();
                AllDataItem.ReplaceRange(tArrItem);
                // Alternate barcodes are loaded before FilterData runs, because its barcode lookup
                // reads this list.
                AllDataItemMultiBarcode = await DataAccess.ItemMultiBarcode.GetAsync();
                FilterData();
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Applies the group, subgroup and search filters, appends alternate-barcode rows, maps
        /// each item to a display row, and replaces DataItemList in one step.
        /// </summary>
        public void FilterData(bool isBarcodeSearch = false)
        {
            string lSearchText = searchText?.ToLower();
            // The group filter applies only when the group option is on and a group is selected;
            // otherwise every cached item passes.
            IEnumerable<Item> list = SelectedItemGroup == null || !Options.options.IsDisIg ?
                AllDataItem
                : AllDataItem.Where(group => group.groupid == SelectedItemGroup.groupid);
            if (SelectedItemSubGroup != null && Options.options.IsDisSg)
            {
                // Subgroups are matched by name, ignoring case and surrounding spaces, so several
                // subgroup ids sharing a name all count. If no id matches, the subgroup filter is
                // skipped and the list is not emptied.
                var filtered_subgroupids = AllDataItemSubGroupList.Where(d => d.subgroupname?.ToLower()?.Trim() == SelectedItemSubGroup.subgroupname?.ToLower()?.Trim())
                                                        .Select(d => d.subgroupid);
                if (filtered_subgroupids.Any())
                    list = list.Where(sub => filtered_subgroupids.Contains(sub.subgroupid));
            }
            // Items match when the name contains the search text. The barcode must equal the text
            // for a barcode search and only contain it otherwise. Both sides are compared in lower
            // case.
            list = !string.IsNullOrWhiteSpace(lSearchText) ?
                list.Where(txt => (txt.item_name?.ToLower().Contains(lSearchText) ?? false) || (isBarcodeSearch ? txt.product_barcode?.ToLower() == lSearchText : (txt.product_barcode?.ToLower().Contains(lSearchText) ?? false)))
                : list;
            if (!string.IsNullOrWhiteSpace(lSearchText))
            {
                // Alternate-barcode matches need exact equality on either barcode field. Only the
                // first match picks the product, found by a case-insensitive comparison of
                // product_barcode.
                var m_barcodes_ = AllDataItemMultiBarcode.FindAll(imb => imb.product_barcode?.ToLower() == lSearchText || imb.barcode?.ToLower() == lSearchText);
                var m_barcode_ = m_barcodes_.FirstOrDefault();
                Item product = m_barcode_ != null ? AllDataItem.FirstOrDefault(imb => imb.product_barcode?.ToLower() == m_barcode_.product_barcode?.ToLower()) : null;
                if (m_barcodes_.Count > 0 && product != null)
                {
                    foreach (var item in m_barcodes_)
                    {
                        // Each matching entry yields a clone of the product whose product_barcode
                        // is replaced by the alternate barcode. For example, a search for "abc"
                        // that hits entry {product_barcode "P1", barcode "ABC"} adds a copy of
                        // item P1 showing barcode "ABC". The check below compares exactly, so
                        // entries that differ from the product only in letter case add no row.
                        var temp_product = Functions.CloneObj(product);
                        if (temp_product.product_barcode == item.product_barcode)
                        {
                            temp_product.product_barcode = item.barcode;
                            list = list.Add(temp_product);
                        }
                    }
                }
            }
            if (list == null)
                return;

            // The projection is lazy and runs when ReplaceRange enumerates it, so it uses the
            // SelectedPriceType current at that moment.
            var mappedItems = list.Select(x => new ItemListVir
            {
                // Map other properties
                itemid = x.itemid,
                expire = x.expire,
                costing_sorting_no = x.costing_sorting_no,
                costing_require_qty = x.costing_require_qty,
                costing_itemid = x.costing_itemid,
                parent_require_qty = x.parent_require_qty,
                parent_itemid = x.parent_itemid,
                lock_ = x.lock_,                
                minimumqty = x.minimumqty,
                is_selected_to_print = x.is_selected_to_print,
                unit = x.unit,
                product_barcode = x.product_barcode,
                item_name = x.item_name,
                item_type = x.item_type,
                subgroupid = x.subgroupid,
                groupid = x.groupid,
                itemSubGroup = x.itemSubGroup,
                itemGroup = x.itemGroup,
                itemPrices = x.itemPrices,
                price = x.itemPrices.FirstOrDefault(y => SelectedPriceType != null && y != null ? y.priceid == SelectedPriceType?.priceid : false)?.price ?? 0,
                itemname = x.item_name + (string.IsNullOrWhiteSpace(x.unit) ? "" : "/" + x.unit),
            });
            DataItemList.ReplaceRange(mappedItems);
        }

        /// <summary>
        /// Runs as async void from the constructor, so these lists fill after construction returns
        /// and any exception is not seen by the caller.
        /// </summary>
        async void GetData()
        {
            // Groups are loaded only when the group option is on, and subgroups only when the
            // subgroup option is on; both lists are sorted by name.
            if (Options.options.IsDisIg)
            {
                DataItemGroupList.Clear();
                var xGroups = await DataAccess.ItemGroup.GetAsync();
                xGroups = xGroups?.OrderBy(i => i.group_name).ToList();
                DataItemGroupList.ReplaceRange(xGroups);
            }
            if (Options.options.IsDisSg)
            {
                AllDataItemSubGroupList.Clear();
                var xSubGroups = await DataAccess.ItemSubGroup.GetAsync();
                xSubGroups = xSubGroups?.OrderBy(i => i.subgroupname).ToList();
                AllDataItemSubGroupList.ReplaceRange(xSubGroups);
            }
            DataPriceTypeList.Clear();
            var xPriceType = await DataAccess.PriceType.GetAsync();
            // The first price type returned is removed before the rest are shown; on an empty list
            // FirstOrDefault gives null and nothing is removed.
            xPriceType.Remove(xPriceType.FirstOrDefault());
            DataPriceTypeList.ReplaceRange(xPriceType);
            // An existing selection is kept; otherwise the first remaining price type is chosen,
            // or null when none remain.
            SelectedPriceType = SelectedPriceType ?? DataPriceTypeList.FirstOrDefault();
        }
    }
}

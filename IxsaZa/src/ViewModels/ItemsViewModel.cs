/*
 * Backs an item list view. LoadItemsCommand loads every item with its children into AllData, then
 * GetData fills the lookup lists for groups, subgroups, alternate barcodes and price types.
 * FilterData narrows AllData by the selected group, subgroup and search text. It then projects
 * each item into an ItemListVir priced for the selected price type and swaps the result into
 * DataItemList. Setting SearchText refilters, but changing a selection does not, so callers run
 * FilterData themselves.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using IxsaZa.Models;
using IxsaZa.Helpers;
using System.Linq;
using IxsaZa.Globals;

namespace IxsaZa.ViewModels
{
    public class ItemsViewModel : BaseViewModel
    {
        private ItemGroup selectedItemGroup;
        private ItemSubGroup selectedItemSubGroup;
        private PriceType selectedPriceType;
        private string searchText;

        public ObservableRangeCollection<Item> AllData { get; set; }
        public ObservableRangeCollection<ItemListVir> DataItemList { get; set; }
        public ObservableRangeCollection<ItemGroup> DataItemGroupList { get; set; }
        public ObservableRangeCollection<ItemSubGroup> AllDataItemSubGroupList { get; set; }
        public ObservableRangeCollection<PriceType> DataPriceTypeList { get; set; }
        public Command LoadItemsCommand { get; set; }
        public List<ItemListVir> tempList { get; set; }
        public List<ItemMultiBarcode> AllDataItemMultiBarcode { get; set; }

        public ItemGroup SelectedItemGroup
        {
            get => selectedItemGroup; set => SetProperty(ref selectedItemGroup, value);
        }
        public ItemSubGroup SelectedItemSubGroup
        {
            get => selectedItemSubGroup; set => SetProperty(ref selectedItemSubGroup, value);
        }
        public PriceType SelectedPriceType
        {
            get => selectedPriceType; set => SetProperty(ref selectedPriceType, value);
        }
        public string SearchText
        {
            get => searchText;
            set
            {
                // Written straight to the field, so no PropertyChanged is raised for SearchText;
                // only the list refreshes.
                searchText = value;
                FilterData();
            }
        }

        public ItemsViewModel()
        {
            Title = Resources.AppResources.ItemList;

            AllData = new ObservableRangeCollection<Item>();
            DataItemList = new ObservableRangeCollection<ItemListVir>();
            DataItemGroupList = new ObservableRangeCollection<ItemGroup>();
            AllDataItemSubGroupList = new ObservableRangeCollection<ItemSubGroup>();
            DataPriceTypeList = new ObservableRangeCollection<PriceType>();
            AllDataItemMultiBarcode = new List<ItemMultiBarcode>();

            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        async Task ExecuteLoadItemsCommand()
        {
            if (IsBusy) return;

            IsBusy = true;

            try
            {
                AllData.Clear();
                var allData = await DataAccess.Item.GetWithChildrenAsync();
                AllData.ReplaceRange(allData);
                // FilterData runs before GetData has set SelectedPriceType, so on a first load
                // every price comes out 0 until FilterData is called again.
                FilterData();
                // GetData is async void and not awaited, so its lists may fill after IsBusy is
                // back to false, and its exceptions don't reach the catch below.
                GetData();
            }
            catch (Exception) { }
            finally
            {
                IsBusy = false;
            }
        }

        async void GetData()
        {
            // Group and subgroup lists load only when their option flags are set, and both are
            // sorted by name.
            if (Options.options.IsDisIg)
            {
                DataItemGroupList.Clear();
                var IG = await DataAccess.ItemGroup.GetAsync();
                IG = IG.OrderBy(i => i.group_name).ToList();
                DataItemGroupList.ReplaceRange(IG);
            }
            if (Options.options.IsDisSg)
            {
                AllDataItemSubGroupList.Clear();
                var ISG = await DataAccess.ItemSubGroup.GetAsync();
                ISG = ISG.OrderBy(i => i.subgroupname).ToList();
                AllDataItemSubGroupList.ReplaceRange(ISG);
            }

            AllDataItemMultiBarcode = await DataAccess.ItemMultiBarcode.GetAsync();

            DataPriceTypeList.Clear();
            var PT = await DataAccess.PriceType.GetAsync();
            // The first price type returned is dropped from the choices; on an empty list
            // Remove(null) just returns false. The first remaining one becomes the default
            // selection.
            PT.Remove(PT.FirstOrDefault());
            DataPriceTypeList.ReplaceRange(PT);
            SelectedPriceType = DataPriceTypeList.FirstOrDefault();
        }

        public void FilterData()
        {
            string _filter_text = searchText?.ToLower();
            var newItemList = AllData.AsEnumerable();
            // The group filter is the first step, so starting from AllData here is the same as
            // starting from newItemList.
            if (SelectedItemGroup != null && Options.options.IsDisIg)
            {
                newItemList = AllData.Where(group => group.groupid == SelectedItemGroup.groupid);
            }
            if (SelectedItemSubGroup != null && Options.options.IsDisSg)
            {
                // Subgroups match by name, ignoring case and outer spaces, so every id that shares
                // the selected name counts. For example, " Drinks" and "drinks" with ids 4 and 9
                // both let through items in 4 or 9. If no id matches, this filter is skipped
                // rather than emptying the list.
                var filtered_subgroupids = AllDataItemSubGroupList.Where(d => d.subgroupname?.ToLower()?.Trim() == SelectedItemSubGroup.subgroupname?.ToLower()?.Trim()).Select(d => d.subgroupid);
                if (filtered_subgroupids.Any())
                {
                    newItemList = newItemList.Where(sub => filtered_subgroupids.Contains(sub.subgroupid));
                }
            }
            if (!string.IsNullOrWhiteSpace(_filter_text))
            {
                // Alternate barcodes containing the text are mapped to their product_barcode, so
                // an item also matches through one of its extra barcodes. For example, text "55"
                // and a row with barcode "8855" and product_barcode "P1" keep item P1.
                var item_code_list = AllDataItemMultiBarcode.FindAll(b => b.barcode?.ToLower().Contains(_filter_text) == true).Select(s => s.product_barcode).Distinct().ToList();
                newItemList = newItemList.Where(i => (i.item_name?.ToLower().Contains(_filter_text) == true) || (i.product_barcode?.ToLower().Contains(_filter_text) == true) || item_code_list.Contains(i.product_barcode));
            }

            // Each price is taken from the first itemPrices entry whose priceid equals the
            // selected price type's. With no selection or no match, it is 0.
            var final = newItemList.Select(x => new ItemListVir
            {
                itemid = x.itemid,
                costing_sorting_no=x.costing_sorting_no,
                costing_require_qty=x.costing_require_qty,
                costing_itemid=x.costing_itemid,
                parent_require_qty=x.parent_require_qty,
                parent_itemid=x.parent_itemid,
                lock_=x.lock_,
                minimumqty=x.minimumqty,
                is_selected_to_print=x.is_selected_to_print,
                unit=x.unit,
                product_barcode=x.product_barcode,
                item_name = x.item_name,
                item_type=x.item_type,
                subgroupid = x.subgroupid,
                groupid = x.groupid,
                itemSubGroup=x.itemSubGroup,
                itemGroup=x.itemGroup,
                itemPrices=x.itemPrices,
                price = x.itemPrices.FirstOrDefault(y => (SelectedPriceType != null && y != null && (y.priceid == SelectedPriceType.priceid)))?.price ?? 0
            });
            // The query is lazy and is evaluated only when ReplaceRange reads it, using the
            // selections in force at that moment.
            DataItemList.ReplaceRange(final);
        }
    }
}

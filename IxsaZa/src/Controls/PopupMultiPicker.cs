/*
 * Turns an entry into a picker that opens a popup list for choosing an item from ItemsSource and,
 * when SubItemsSource has entries, a sub item from a row of tappable chips. Tapping the entry
 * pushes the popup. While it is open, choices are kept in TempSelectedItem and
 * TempSelectedSubItem. They are copied into SelectedItem and SelectedSubItem by
 * AssignSelectedData, or directly on selection when there are no sub items. The change callbacks
 * of those two properties rebuild the entry text and raise SelectedItemChanged, and any closing of
 * the popup raises PopupClosed. Items are read by member name through GetValue, using the
 * DisplayMember, SubDisplayMember, SubFilterMember and SubSelectedMember settings.
 */
using IxsaZa.Globals;
using IxsaZa.Resources;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace IxsaZa.Controls
{
    public class PopupMultiPicker : StackLayout
    {
        /// <summary>
        /// Two-way text shown in the inner entry; the change callback copies every new value into
        /// popupEntry.Text, including values pushed in by a binding.
        /// </summary>
        public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text), typeof(string), typeof(PopupMultiPicker),
            defaultValue: null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                (bindable as PopupMultiPicker).popupEntry.Text = newValue as string;
            });

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);
                // The TextProperty change callback also updates the entry, so values set through a
                // binding are shown as well.
                popupEntry.Text = value;
            }
        }
        /// <summary>
        /// The change callback copies the value into the entry's Placeholder; a null value becomes
        /// a null placeholder.
        /// </summary>
        public static readonly BindableProperty PlaceholderTextProperty =
        BindableProperty.Create(nameof(PlaceholderText), typeof(string), typeof(PopupMultiPicker),
            defaultValue: "", defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                (bindable as PopupMultiPicker).popupEntry.Placeholder = newValue?.ToString();
            });
        public string PlaceholderText
        {
            get { return (string)GetValue(PlaceholderTextProperty); }
            set
            {
                SetValue(PlaceholderTextProperty, value);
            }
        }
        /// <summary>
        /// Top-level list shown in the popup's ListView and searched by the search bar; it is read
        /// each time the popup opens, so changes apply on the next open.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.Create(nameof(ItemsSource), typeof(System.Collections.IList), typeof(PopupMultiPicker),
            defaultValue: null, defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                (bindable as PopupMultiPicker).ItemsSource = newValue as System.Collections.IList;
            });
        public System.Collections.IList ItemsSource
        {
            get { return (System.Collections.IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
        /// <summary>
        /// Pool of all sub items; FilterSubgroup shows only those whose SubFilterMember value
        /// matches the current item's. Setting this list rebuilds the chip row at once, even while
        /// the popup is closed.
        /// </summary>
        public static readonly BindableProperty SubItemsSourceProperty =
        BindableProperty.Create(nameof(SubItemsSource), typeof(System.Collections.IList), typeof(PopupMultiPicker),
            defaultValue: null, defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                (bindable as PopupMultiPicker).SubItemsSource = newValue as System.Collections.IList;
                (bindable as PopupMultiPicker).FilterSubgroup();
            });
        public System.Collections.IList SubItemsSource
        {
            get { return (System.Collections.IList)GetValue(SubItemsSourceProperty); }
            set { SetValue(SubItemsSourceProperty, value); }
        }
        /// <summary>
        /// Member name read from each top-level item for the list label, the search filter and the
        /// entry text; when blank, the SelectedItem callback leaves the text alone and raises no
        /// event.
        /// </summary>
        public static readonly BindableProperty DisplayMemberProperty =
        BindableProperty.Create(nameof(DisplayMember), typeof(string), typeof(PopupMultiPicker),
            defaultValue: "", defaultBindingMode: BindingMode.OneWay);
        public string DisplayMember
        {
            get { return (string)GetValue(DisplayMemberProperty); }
            set { SetValue(DisplayMemberProperty, value); }
        }
        /// <summary>
        /// Member name read from a sub item for its chip label and for the part of the entry text
        /// after the comma.
        /// </summary>
        public static readonly BindableProperty SubDisplayMemberProperty =
        BindableProperty.Create(nameof(SubDisplayMember), typeof(string), typeof(PopupMultiPicker),
            defaultValue: "", defaultBindingMode: BindingMode.OneWay);
        public string SubDisplayMember
        {
            get { return (string)GetValue(SubDisplayMemberProperty); }
            set { SetValue(SubDisplayMemberProperty, value); }
        }
        /// <summary>
        /// Member name present on both top-level items and sub items; a sub item belongs to an item
        /// when their values for it are equal.
        /// </summary>
        public static readonly BindableProperty SubFilterMemberProperty =
        BindableProperty.Create(nameof(SubFilterMember), typeof(string), typeof(PopupMultiPicker),
            defaultValue: "", defaultBindingMode: BindingMode.OneWay);
        public string SubFilterMember
        {
            get { return (string)GetValue(SubFilterMemberProperty); }
            set { SetValue(SubFilterMemberProperty, value); }
        }
        /// <summary>
        /// Member name used to match a sub item against the committed SelectedSubItem, so the
        /// matching chip is drawn highlighted when the row is built.
        /// </summary>
        public static readonly BindableProperty SubSelectedMemberProperty =
        BindableProperty.Create(nameof(SubSelectedMember), typeof(string), typeof(PopupMultiPicker),
            defaultValue: "", defaultBindingMode: BindingMode.OneWay);
        public string SubSelectedMember
        {
            get { return (string)GetValue(SubSelectedMemberProperty); }
            set { SetValue(SubSelectedMemberProperty, value); }
        }

        public static readonly BindableProperty SelectedItemProperty =
        BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(PopupMultiPicker),
            defaultValue: null, defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                // The callback sets Text to the item's display value, or "" for null or a missing
                // value.
                var picker = bindable as PopupMultiPicker;
                if (string.IsNullOrWhiteSpace(picker.DisplayMember)) { return; }
                picker.Text = newValue?.GetValue(picker.DisplayMember)?.ToString() ?? "";
                // When a sub item is also selected, the event is left to the SelectedSubItem
                // callback, which builds the combined text and raises it.
                if (picker.SubItemsSource == null || picker.SelectedSubItem == null)
                    OnSelectedItemChanged(bindable, oldValue, newValue);
            });
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public static readonly BindableProperty SelectedSubItemProperty =
        BindableProperty.Create(nameof(SelectedSubItem), typeof(object), typeof(PopupMultiPicker),
            defaultValue: null, defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var picker = bindable as PopupMultiPicker;
                // Both display members must be set. The text is rebuilt from the current
                // SelectedItem, so for an item shown as "Fruit" and a sub item shown as "Apple" it
                // becomes "Fruit , Apple". Setting the sub item to null leaves just "Fruit". The
                // event is raised with the sub item as the new value.
                if (string.IsNullOrWhiteSpace(picker.DisplayMember) || string.IsNullOrWhiteSpace(picker.SubDisplayMember)) { return; }
                picker.Text = picker.SelectedItem?.GetValue(picker.DisplayMember)?.ToString() ?? "";
                if (picker.SelectedSubItem != null) picker.Text += " , " + picker.SelectedSubItem?.GetValue(picker.SubDisplayMember)?.ToString();
                OnSelectedItemChanged(bindable, oldValue, newValue);
            });
        public object SelectedSubItem
        {
            get { return GetValue(SelectedSubItemProperty); }
            set { SetValue(SelectedSubItemProperty, value); }
        }

        public event EventHandler<SelectedItemChangedEventArgs> SelectedItemChanged;

        /// <summary>
        /// Shared by both selection callbacks; the event index is always 0, so handlers must read
        /// the selected object rather than an index.
        /// </summary>
        private static void OnSelectedItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as PopupMultiPicker)?.SelectedItemChanged?.Invoke(bindable, new SelectedItemChangedEventArgs(newValue, 0));
        }

        public event EventHandler<EventArgs> PopupClosed;

        /// <summary>
        /// Raised from the popup's Disappearing handler, so it fires after cancel, after a commit
        /// and after any other dismissal.
        /// </summary>
        private void OnPopupClosed(BindableObject bindable)
        {
            (bindable as PopupMultiPicker)?.PopupClosed?.Invoke(bindable, new EventArgs());
        }

        private readonly ClearEntry popupEntry;
        /// <summary>
        /// Holds the sub-item chips; the same layout is reused as the content of each popup's
        /// horizontal scroller and is refilled by FilterSubgroup.
        /// </summary>
        private StackLayout slSndbody = new StackLayout() { Orientation = StackOrientation.Horizontal };

        public PopupMultiPicker()
        {
            popupEntry = new ClearEntry { IsPopupType = true, IsClearBtnVisible = true };
            this.Children.Add(popupEntry);
            popupEntry.TouchAction += Entry_Tapped;
            // On every text change, the entry is made read-only on Android and given focus on UWP;
            // other platforms are untouched.
            popupEntry.TextChanged += (sd, er) =>
            {
                if (Device.RuntimePlatform == Device.Android) popupEntry.IsReadOnly = true;
                else if (Device.RuntimePlatform == Device.UWP) popupEntry.Focus();
            };
        }

        /// <summary>
        /// A Down action opens the popup. Any other action clears both selections, which through
        /// their callbacks resets the text to "" and raises SelectedItemChanged.
        /// </summary>
        private void Entry_Tapped(ClearEntry.ActionType action)
        {
            if (action == ClearEntry.ActionType.Down) InitializePicker();
            else
            {
                SelectedItem = null;
                SelectedSubItem = null;
            }
        }

        /// <summary>
        /// Set just before the popup is pushed and cleared in its Disappearing handler, so repeated
        /// taps while a popup is open or still animating in do not stack a second one.
        /// </summary>
        private bool isModalOpened;
        private async void InitializePicker()
        {
            if (isModalOpened) return;

            var listView = new ListView { HasUnevenRows = true };

            // The ListView gets the current SelectedItem before ItemSelected is subscribed, so
            // this initial highlight does not commit anything or close the popup.
            listView.ItemsSource = ItemsSource;
            listView.ItemTemplate = new DataTemplate(() =>
            {
                var r = new StackLayout
                {
                    Padding = 10,
                    Orientation = StackOrientation.Horizontal
                };
                var s = new Label();
                if (!string.IsNullOrWhiteSpace(DisplayMember))
                    s.SetBinding(Label.TextProperty, DisplayMember);
                r.Children.Add(s);
                return new MyViewCell() { View = r };
            });
            listView.SelectedItem = SelectedItem;
            listView.ItemSelected += async (sd, er) =>
            {
                // Without sub items, a tap commits the item and closes the popup. With sub items,
                // it only records a tentative item and rebuilds the chip row for it, leaving the
                // popup open.
                if (SubItemsSource == null || SubItemsSource.Count < 1)
                {
                    SelectedItem = listView.SelectedItem;
                    if (!string.IsNullOrWhiteSpace(DisplayMember))
                        Text = SelectedItem?.GetValue(DisplayMember)?.ToString() ?? "";
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                }
                else
                {
                    TempSelectedItem = listView.SelectedItem;
                    FilterSubgroup();
                }
            };

            var searchBar = new SearchBar { Placeholder = AppResources.Search };
            searchBar.TextChanged += (sd, er) =>
            {
                // A whitespace-only or empty query restores the full list. Otherwise matching is a
                // case-insensitive substring test on the display value, so "ap" keeps both "Apple"
                // and "Grape". Items without a value are dropped.
                System.Collections.IList source = ItemsSource;
                var txt = searchBar.Text?.ToLower();
                if (!string.IsNullOrWhiteSpace(txt))
                {
                    source = ItemsSource.Cast<object>().Where(i => i.GetValue(DisplayMember)?.ToString()?.ToLower()?.Contains(txt) ?? false).ToList();
                }
                listView.ItemsSource = source;
            };

            // Tentative values start from the committed selection, so reopening shows the chips
            // for the current item and discards anything left from a cancelled session.
            TempSelectedItem = SelectedItem;
            TempSelectedSubItem = SelectedSubItem;

            FilterSubgroup();
            // FilterSubgroup always clears TempSelectedSubItem, so it is restored here; otherwise
            // pressing Search without touching a chip would clear the committed sub item.
            TempSelectedSubItem = SelectedSubItem;

            // The scroller and the Search button are shown only when SubItemsSource has at least
            // one entry; a null list counts as empty.
            var svSubgrpups = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                Content = slSndbody,
                IsVisible = SubItemsSource?.Count > 0
            };
            var line = new BoxView
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["Line"],
                Margin = new Thickness(-10, 5, -10, 0)
            };
            var btnCancel = new MyButton
            {
                Style = (Style)(Xamarin.Forms.Application.Current.Resources["CancelButton"])
            };
            // Cancel closes the popup without copying the tentative values; SelectedItem and
            // SelectedSubItem stay as they were.
            btnCancel.Clicked += async (sd, er) =>
            {
                Unfocus();
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
            };
            var btnSearch = new MyButton
            {
                Text = AppResources.Search,
                Style = (Style)(Xamarin.Forms.Application.Current.Resources["ButtonStyle"]),
                BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["ColorPrimary"],
                IsVisible = SubItemsSource?.Count > 0
            };

            // Search commits whatever item and sub item are tentatively chosen, which is how an
            // item is confirmed without picking a chip.
            btnSearch.Clicked += (sd, er) => AssignSelectedData();

            var buttonLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 5, 0, 0),
                HorizontalOptions = LayoutOptions.End,
                Children = { btnCancel, btnSearch }
            };
            var stackLayout = new Frame
            {
                Content = new StackLayout
                {
                    Children = { searchBar, listView, svSubgrpups, line, buttonLayout }
                },
                BackgroundColor = Color.White,
                Margin = 10,
                Padding = 10
            };

            PopupPage popup = new PopupPage
            {
                Content = stackLayout
            };

            popup.Appearing += async (sd, er) =>
            {
                await Task.Delay(80);
            };

            // Clearing the flag here lets the next Down tap open a new popup, whichever way this
            // one was closed.
            popup.Disappearing += (sd, er) =>
            {
                this.isModalOpened = false;
                OnPopupClosed(this);
            };

            this.isModalOpened = true;
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
        }
        /// <summary>
        /// The highlighted chip's frame and label, kept so the next tap can restore it to white
        /// with black text; they are set while the row is built and by chip taps.
        /// </summary>
        Frame LastSelectedFrame;
        Label LastSelectedLabel;

        private void FilterSubgroup()
        {
            // Nothing is rebuilt unless SubFilterMember and SubItemsSource are both set. With no
            // tentative item, the row is simply emptied.
            if (string.IsNullOrWhiteSpace(SubFilterMember) || SubItemsSource == null) { return; }
            // For a tentative item whose SubFilterMember value is 3, only sub items whose own
            // value for that member equals 3 are kept; the comparison uses Equals on the sub
            // item's value.
            var subGroups = TempSelectedItem == null ? null :
                SubItemsSource.Cast<object>().Where(i => i.GetValue(SubFilterMember)?.Equals(TempSelectedItem?.GetValue(SubFilterMember)) ?? false).ToList();
            slSndbody.Children.Clear();
            TempSelectedSubItem = null;
            if (subGroups != null && subGroups.Count > 0)
            {
                foreach (var sub in subGroups)
                {
                    // The highlight follows the committed SelectedSubItem, not the tentative one,
                    // matched by their SubSelectedMember values.
                    var isSelected = SelectedSubItem == null ? false : sub.GetValue(SubSelectedMember)?.Equals(SelectedSubItem?.GetValue(SubSelectedMember)) ?? false;
                    var subLabel = new Label
                    {
                        Text = sub.GetValue(SubDisplayMember)?.ToString(),
                        TextColor = isSelected ? Color.White : Color.Black
                    };
                    var subFrame = new Frame
                    {
                        VerticalOptions = LayoutOptions.Center,
                        BorderColor = (Color)Xamarin.Forms.Application.Current.Resources["ColorPrimary"],
                        Padding = 12,
                        Content = new StackLayout
                        {
                            Children = { subLabel },
                            Padding = 0
                        },
                        BackgroundColor = isSelected ? (Color)Xamarin.Forms.Application.Current.Resources["ColorPrimary"] : Color.White,
                        HasShadow = false,
                    };
                    slSndbody.Children.Add(subFrame);
                    if (isSelected)
                    {
                        LastSelectedFrame = subFrame;
                        LastSelectedLabel = subLabel;
                    }

                    TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.Tapped += (s, e) =>
                    {
                        // Each tap first clears the previous highlight, so at most one chip stays
                        // highlighted.
                        if (LastSelectedFrame != null) LastSelectedFrame.BackgroundColor = Color.White;
                        if (LastSelectedLabel != null) LastSelectedLabel.TextColor = Color.Black;
                        // Tapping a different chip highlights it and commits it together with the
                        // tentative item right away, which also closes the popup.
                        if (LastSelectedFrame != subFrame)
                        {
                            subFrame.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["ColorPrimary"];
                            subLabel.TextColor = Color.White;
                            TempSelectedSubItem = sub;
                            LastSelectedFrame = subFrame;
                            LastSelectedLabel = subLabel;

                            AssignSelectedData();
                        }
                        else
                        {
                            // Tapping the highlighted chip again deselects it: no chip stays
                            // highlighted, and Search would then commit the item with no sub item.
                            TempSelectedSubItem = null;
                            LastSelectedFrame = null;
                            LastSelectedLabel = null;
                        }
                    };
                    subFrame.GestureRecognizers.Add(tapGestureRecognizer);
                }
            }
            else TempSelectedSubItem = null;
        }

        /// <summary>
        /// Working values for the open popup; they reach the bindable properties only through
        /// AssignSelectedData or the direct commit in ItemSelected.
        /// </summary>
        private object TempSelectedItem;
        private object TempSelectedSubItem;

        private async void AssignSelectedData()
        {
            Unfocus();
            // SelectedItem is set before SelectedSubItem because the sub item's callback builds
            // the combined text from SelectedItem; the reverse order would show the old item's
            // name before the sub item.
            SelectedItem = TempSelectedItem;
            SelectedSubItem = TempSelectedSubItem;
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }
    }
}

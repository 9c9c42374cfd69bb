/*
 * Wraps a ClearEntry in a layout and, when the entry is tapped, opens a popup page with a search
 * bar, a list built from ItemsSource and a close button, so the user can pick one item. Picking an
 * item sets SelectedItem. Its change handler reads the DisplayMember property by reflection to
 * fill Text, which writes the entry, and then raises SelectedItemChanged. The entry's clear action
 * resets SelectedItem and raises ClearTapped. Closing the popup raises PopupClosed.
 */
using IxsaZa.Models;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using IxsaZa.Resources;
using IxsaZa.Globals;
using IxsaZa.Behaviors;

namespace IxsaZa.Controls
{
    public class PopupPicker : StackLayout
    {
        /// <summary>
        /// Two-way; each change, whether from a binding or from the setter, is copied into the
        /// inner entry's Text.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(propertyName: "Text",
            returnType: typeof(string),
            declaringType: typeof(PopupPicker),
            defaultBindingMode: BindingMode.TwoWay,
            defaultValue: null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((PopupPicker)bindable).popupEntry.Text = newValue as string;
            });

        public string Text
        {
            get => (string)GetValue(TextProperty);
            // The setter also pushes the value into the entry; a binding update goes through
            // SetValue only and skips this line, so the property's changed handler keeps the
            // entry in step with bindings.
            set { 
                SetValue(TextProperty, value);
                popupEntry.Text = value;
            }
        }

        /// <summary>
        /// Forwarded to the entry's placeholder. The handler runs only when the value changes, so
        /// the default "" is never pushed and the entry keeps its own placeholder until this is
        /// set.
        /// </summary>
        public static readonly BindableProperty PlaceholderTextProperty =
            BindableProperty.Create(propertyName: "PlaceholderText",
            returnType: typeof(string),
            declaringType: typeof(PopupPicker),
            defaultBindingMode: BindingMode.TwoWay,
            defaultValue: "",
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((PopupPicker)bindable).popupEntry.Placeholder = newValue?.ToString();
            });

        public string PlaceholderText
        {
            get => (string)GetValue(PlaceholderTextProperty);
            set
            {
                SetValue(PlaceholderTextProperty, value);
            }
        }

        /// <summary>
        /// The change handler does nothing. The list is read when the popup is built and again on
        /// each search keystroke, so replacing it while the popup is open shows up only once the
        /// search text changes.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(propertyName: "ItemsSource",
            returnType: typeof(IList),
            declaringType: typeof(PopupPicker),
            defaultBindingMode: BindingMode.OneWay,
            defaultValue: null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {

            });

        public IList ItemsSource
        {
            get => (IList)GetValue(ItemsSourceProperty);
            set
            {
                SetValue(ItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// Name of a public property on each item. It is used as the row label's binding path and,
        /// by reflection, to derive Text from the selected item and to match search text.
        /// </summary>
        public static readonly BindableProperty DisplayMemberProperty =
            BindableProperty.Create(propertyName: "DisplayMember",
            returnType: typeof(string),
            declaringType: typeof(PopupPicker),
            defaultBindingMode: BindingMode.OneWay,
            defaultValue: "");

        public string DisplayMember
        {
            get => (string)GetValue(DisplayMemberProperty);
            set { SetValue(DisplayMemberProperty, value); }
        }

        /// <summary>
        /// Optional second property, shown in the row after the first label and also matched by
        /// search.
        /// </summary>
        public static readonly BindableProperty ExtraDisplayMemberProperty =
            BindableProperty.Create(propertyName: "ExtraDisplayMember",
            returnType: typeof(string),
            declaringType: typeof(PopupPicker),
            defaultBindingMode: BindingMode.OneWay,
            defaultValue: "");

        public string ExtraDisplayMember
        {
            get => (string)GetValue(ExtraDisplayMemberProperty);
            set { SetValue(ExtraDisplayMemberProperty, value); }
        }

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(propertyName: "SelectedItem",
                returnType: typeof(object),
                declaringType: typeof(PopupPicker),
                defaultBindingMode: BindingMode.OneWay,
                defaultValue: null,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    // With a blank DisplayMember the handler returns here, so Text is not updated
                    // and SelectedItemChanged is not raised.
                    var r = bindable as PopupPicker;
                    if (string.IsNullOrWhiteSpace(r.DisplayMember))
                    {
                        return;
                    }

                    // Reads the named property from the runtime type of the new item. A null item,
                    // a missing property or a null value all yield "", so selecting null after the
                    // clear action empties the entry.
                    r.Text = newValue?.GetType()?.GetProperty(r.DisplayMember)?.GetValue(newValue, null)?.ToString() ?? "";

                    OnSelectedItemChanged(bindable, oldValue, newValue);
                });

        public object SelectedItem
        {
            get => (object)GetValue(SelectedItemProperty);
            set { SetValue(SelectedItemProperty, value); }
        }

        public event EventHandler<SelectedItemChangedEventArgs> SelectedItemChanged;

        /// <summary>
        /// Passes 0 as the item index in the event args.
        /// </summary>
        private static void OnSelectedItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as PopupPicker)?.SelectedItemChanged?.Invoke(bindable, new SelectedItemChangedEventArgs(newValue, 0));
        }

        public static readonly BindableProperty IsValidProperty =
           BindableProperty.Create(propertyName: "IsValid",
           returnType: typeof(bool),
           declaringType: typeof(PopupPicker),
           defaultBindingMode: BindingMode.TwoWay,
           defaultValue: true);

        public bool IsValid
        {
            get => (bool)GetValue(IsValidProperty);
            set { SetValue(IsValidProperty, value); }
        }

        /// <summary>
        /// Forwarded to the inner entry's IsEnabled.
        /// </summary>
        public static readonly BindableProperty IsEnableProperty =
            BindableProperty.Create("IsEnable", typeof(bool), typeof(CustomerPicker), true,
                BindingMode.TwoWay, null, propertyChanged: (bindable, oldValue, newValue) =>
                {
                    ((PopupPicker) bindable).popupEntry.IsEnabled = (bool) newValue;

                });
        public bool IsEnable
        {
            get => (bool)GetValue(IsEnableProperty);
            set { SetValue(IsEnableProperty, value); }
        }

        public static readonly BindableProperty CheckValidProperty =
            BindableProperty.Create(propertyName: "CheckValid",
                returnType: typeof(bool),
                declaringType: typeof(PopupPicker),
                defaultBindingMode: BindingMode.TwoWay,
                defaultValue: true);
            
        public bool CheckValid
        {
            get => (bool)GetValue(CheckValidProperty);
            set { SetValue(CheckValidProperty, value); }
        }

        public event EventHandler<EventArgs> PopupClosed;

        private void OnPopupClosed(BindableObject bindable)
        {
            (bindable as PopupPicker)?.PopupClosed?.Invoke(bindable, new EventArgs());
        }

        public event EventHandler<EventArgs> ClearTapped;

        private void OnClearTapped(BindableObject bindable)
        {
            (bindable as PopupPicker)?.ClearTapped?.Invoke(bindable, new EventArgs());
        }

        /// <summary>
        /// Registered under the name "ClearBtnVisible" and forwarded to the entry's clear-button
        /// visibility.
        /// </summary>
        public static readonly BindableProperty IsClearBtnVisibleProperty =
            BindableProperty.Create("ClearBtnVisible", typeof(bool), typeof(PopupPicker), false,
                BindingMode.OneWay, null, propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var ape = bindable as PopupPicker;
                    if (ape == null) return;
                    ape.popupEntry.IsClearBtnVisible = (bool)newValue;
                });

        public bool ClearBtnVisible
        {
            get => (bool)GetValue(IsClearBtnVisibleProperty);
            set
            {
                SetValue(IsClearBtnVisibleProperty, value);
            }
        }

        /// <summary>
        /// Forwarded to the entry's HorizontalTextAlignment.
        /// </summary>
        public static readonly BindableProperty TextAlignmentProperty =
            BindableProperty.Create("TextAlignment", typeof(TextAlignment), typeof(PopupPicker), null,
                BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
                {
                    ((PopupPicker) bindable).popupEntry.HorizontalTextAlignment = (TextAlignment) newValue;
                });

        public TextAlignment TextAlignment
        {
            get => (TextAlignment)GetValue(TextAlignmentProperty);
            set => SetValue(TextAlignmentProperty, value);
        }

        /// <summary>
        /// Created in the constructor and never replaced; every forwarding handler above writes to
        /// it.
        /// </summary>
        private readonly ClearEntry popupEntry;

        public PopupPicker()
        {
            Behaviors.Add(new PopupPickerBehavior());
            popupEntry = new ClearEntry()
            {
                IsPopupType = true,
            };

            Children.Add(popupEntry);
            // TouchAction reports either the open action or the clear action; Entry_Tapped tells
            // them apart.
            popupEntry.TouchAction += Entry_Tapped;

            // After every text change, including those made by a selection, Android sets the entry
            // read-only and UWP gives it focus again; other platforms do nothing here.
            popupEntry.TextChanged += (sd, er) =>
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    popupEntry.IsReadOnly = true;
                }
                else if (Device.RuntimePlatform == Device.UWP)
                {
                    popupEntry.Focus();
                }
            };
        }

        private void Entry_Tapped(ClearEntry.ActionType action)
        {
            // Action value 0 opens the picker. Any other value is treated as the clear action,
            // which resets SelectedItem (emptying Text through its handler when DisplayMember is
            // set) and then raises ClearTapped.
            if ((int) action == 0)
            {
                InitializePicker();
                return;
            }

            SelectedItem = null;
            OnClearTapped(this);
        }

        /// <summary>
        /// Set before PushAsync is awaited, so a second tap during the push is also ignored. The
        /// page's Disappearing handler clears it.
        /// </summary>
        private bool isModalOpened = false;

        /// <summary>
        /// Builds a fresh popup page on every open. The handlers below close over this call's list
        /// view, search bar and item type.
        /// </summary>
        private async void InitializePicker()
        {
            if (isModalOpened)
                return;

            SearchBar searchBar = new SearchBar()
            {
                Placeholder = AppResources.Search
            };

            var listView = new ListView()
            {
                ItemsSource = ItemsSource,
                ItemTemplate = new DataTemplate(() =>
                {
                    var layout = new FlexLayout()
                    {
                        Padding = 10,
                        Direction = FlexDirection.Row
                    };
                    var dname = new Label();
                    if (!string.IsNullOrWhiteSpace(DisplayMember))
                    {
                        dname.SetBinding(Label.TextProperty, DisplayMember);
                    }

                    layout.Children.Add(dname);
                    // With no extra member the label takes all free space (grow 1). With one, the
                    // two labels share it in the ratio 0.4 to 1.
                    FlexLayout.SetGrow(dname, string.IsNullOrWhiteSpace(ExtraDisplayMember) ? 1 : 0.4f);

                    if (!string.IsNullOrWhiteSpace(ExtraDisplayMember))
                    {
                        var dsName = new Label();
                        dsName.SetBinding(Label.TextProperty, ExtraDisplayMember);
                        layout.Children.Add(dsName);
                        FlexLayout.SetGrow(dsName, 1);
                    }

                    return new ViewCell
                    {
                        View = layout
                    };
                }),
            };

            // Takes its look from the application's CancelButton style.
            MyButton closeButton = new MyButton()
            {
                Style = (Style)Application.Current.Resources["CancelButton"]
            };

            // The item type comes from the array element type or the IList<T> the collection
            // implements; a non-generic IList or a null source disables search.
            var sourceType = ItemsSource?.GetType();
            // For example, a List<T> yields T through IList<T>, while an ArrayList implements no
            // IList<> and yields null.
            var itemType = sourceType?.IsArray == true
                ? sourceType.GetElementType()
                : sourceType?.GetInterfaces().FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IList<>))?.GetGenericArguments()[0];

            // Assigning SelectedItem runs its change handler (Text and SelectedItemChanged) before
            // the popup closes. Closing then fires Disappearing, which clears the open flag and
            // raises PopupClosed.
            listView.ItemSelected += async (sd, er) =>
            {
                SelectedItem = listView.SelectedItem;

                if (!string.IsNullOrWhiteSpace(DisplayMember))
                {
                    Text = SelectedItem?.GetType()?.GetProperty(DisplayMember)?.GetValue(SelectedItem, null)?.ToString() ?? "";
                }

                await PopupNavigation.Instance.PopAsync();
            };

            searchBar.TextChanged += (sd, er) =>
            {
                if (itemType == null)
                {
                    return;
                }

                // Looked up on the item type found above, not on each item's runtime type, so a
                // property that exists only on a subclass is not found.
                var prop = itemType.GetProperty(DisplayMember);
                PropertyInfo secprop = null;

                if (!string.IsNullOrWhiteSpace(ExtraDisplayMember))
                {
                    secprop = itemType.GetProperty(ExtraDisplayMember);
                }
                
                // Blank or whitespace search text restores the full source list.
                IList filteredReceipts = ItemsSource;

                // Lower-casing both sides makes the match case-insensitive: searching "AB" becomes
                // "ab" and matches a display value "Cabin".
                var searchStr = searchBar.Text?.ToLower();
                if (!string.IsNullOrWhiteSpace(searchStr))
                {
                    filteredReceipts = ItemsSource.Cast<object>().Where(i =>
                    {
                        // A null property value counts as no match. With an extra member, an item
                        // matches if either value contains the text.
                        var s = prop.GetValue(i)?.ToString().ToLower().Contains(searchStr) ?? false;
                        if (secprop == null)
                        {
                            return s;
                        }

                        var se = secprop.GetValue(i)?.ToString().ToLower().Contains(searchStr) ?? false;
                        return s || se;
                    }).ToList();
                }

                // The filtered result is a new list, so the bound source collection itself is
                // never changed.
                listView.ItemsSource = filteredReceipts;
            };

            // Closing through this button selects nothing, so SelectedItem keeps its earlier
            // value.
            closeButton.Clicked += async (sd, er) =>
            {
                Unfocus();
                await PopupNavigation.Instance.PopAsync();
            };

            Frame content = new Frame()
            {
                Content = new StackLayout
                {
                    Children = { searchBar, listView, closeButton }
                },
                BackgroundColor = Color.White,
                Margin = new Thickness(10),
                Padding = new Thickness(10)
            };

            PopupPage page = new PopupPage
            {
                Content = content,
            };

            page.Appearing += async (sd, er) =>
            {
                await Task.Delay(80);
            };

            page.Disappearing += (sd, er) =>
            {
                isModalOpened = false;
                OnPopupClosed(this);
            };

            isModalOpened = true;
            await PopupNavigation.Instance.PushAsync(page, true);
        }
    }
}

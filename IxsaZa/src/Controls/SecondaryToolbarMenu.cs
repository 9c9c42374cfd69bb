/*
 * Adds an iOS-only overflow toolbar button that opens a popup listing the Text of the visible
 * secondary items, ordered by Priority. Setting SecondaryItems calls Initialize, which builds the
 * ListView and popup and hooks each item's IsVisibleChanged to UpdateVisible so the list stays
 * current. Tapping the button pushes the popup. Picking a row finds the item with the same Text,
 * runs its Command, then closes the popup.
 */
using IxsaZa.Globals;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace IxsaZa.Controls
{
    public class SecondaryToolbarMenu : HideableToolbarItem
    {
        public List<HideableToolbarItem> SecondaryItems
        {
            get { return (List<HideableToolbarItem>)GetValue(SecondaryItemsProperty); }
            set { SetValue(SecondaryItemsProperty, value); }
        }

        /// <summary>
        /// Each assignment runs Initialize on the new list, so the popup and list view exist only
        /// after a list has been set.
        /// </summary>
        public static readonly BindableProperty SecondaryItemsProperty =
            BindableProperty.Create("SecondaryItems", typeof(List<HideableToolbarItem>), typeof(SecondaryToolbarMenu), null, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                (bindable as SecondaryToolbarMenu).Initialize(newValue as List<HideableToolbarItem>);
            });

        private PopupPage popupPage;
        private ListView listView;

        private int lvRowHeight = 40;

        public SecondaryToolbarMenu()
        {
            // The button shows only on iOS; on other platforms it stays hidden.
            IsVisible = Device.RuntimePlatform == Device.iOS;

            Order = ToolbarItemOrder.Secondary;
            IconImageSource = ImageSource.FromFile("more.png");
            Priority = 10;

            Command = new Command(() =>
            {
                ToolClicked();
            });
        }

        async void ToolClicked()
        {
            await PopupNavigation.Instance.PushAsync(popupPage, true);
        }

        void Initialize(List<HideableToolbarItem> items)
        {
            if (items == null)
            {
                return;
            }

            // Each item's visibility change rebuilds the rows, so hiding an item removes it from
            // the popup.
            items.ForEach(t =>
            {
                t.IsVisibleChanged += (sd, er) =>
                {
                    UpdateVisible();
                };
            });

            listView = new ListView()
            {
                BackgroundColor = Color.Black,
                WidthRequest = 200,
                RowHeight = lvRowHeight,
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = new DataTemplate(() =>
                {
                    Label lblName = new Label() { TextColor = Color.White, FontSize = 18, VerticalOptions = LayoutOptions.Center, Margin = 12 };
                    // The rows are strings from UpdateVisible, so "." binds the label to the
                    // item's Text.
                    lblName.SetBinding(Label.TextProperty, ".");

                    return new ViewCell { View = new StackLayout { Children = { lblName } } };
                })
            };

            listView.ItemSelected += new EventHandler<SelectedItemChangedEventArgs>(ListView_ItemSelected);

            var frame = new Frame
            {
                Content = new StackLayout
                {
                    Children = { listView },
                },
                Padding = new Thickness(0, 15, 0, 15),
                BackgroundColor = Color.Transparent
            };

            // With AbsoluteLayoutFlags.All, 0.99 and 0.02 are proportional positions near the
            // top-right corner, and -1 width and height mean auto-size.
            AbsoluteLayout.SetLayoutBounds(frame, new Rectangle(0.99, 0.02, -1, -1));
            AbsoluteLayout.SetLayoutFlags(frame, AbsoluteLayoutFlags.All);

            var stack = new AbsoluteLayout
            {
                Children = { frame },
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                WidthRequest = frame.Width,
                HeightRequest = frame.Height
            };

            popupPage = new PopupPage
            {
                CloseWhenBackgroundIsClicked = true,
                Content = stack,
            };

            UpdateVisible();
        }

        async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises ItemSelected again with null, and this check ends
            // that second call.
            if (e.SelectedItem == null || SecondaryItems == null)
            {
                return;
            }

            // Rows hold only text, so the item is matched by Text; if two items share a Text, Find
            // returns the first.
            var item = SecondaryItems.Find(s => s.Text?.ToString() == e.SelectedItem.ToString());
            var command = item?.Command;
            if (command == null)
            {
                return;
            }

            command.Execute(item.CommandParameter);

            await PopupNavigation.Instance.PopAsync(true);
            // Clearing the selection lets the same row be picked again next time.
            listView.SelectedItem = null;
        }

        void UpdateVisible()
        {
            if (listView == null)
            {
                return;
            }

            // For example, visible items A (Priority 2) and B (Priority 1) plus a hidden C give
            // ["B", "A"]. A null list gives an empty array.
            var items = SecondaryItems?.FindAll(t => t.IsVisible)?.OrderBy(t => t.Priority)?.Select(i => i.Text)?.ToArray() ?? new string[] { };

            listView.ItemsSource = items;
            // The list is sized to fit its rows: two rows at 40 give a height of 80, and none
            // gives 0.
            listView.HeightRequest = lvRowHeight * items.Length;
        }
    }
}

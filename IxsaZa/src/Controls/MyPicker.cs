/*
 * Picker built on ClearEntry: a touch opens a popup list of ItemsSource, and choosing an item sets
 * SelectedItem and the shown Text, then closes the popup. DisplayMember names a property read for
 * both the list rows and the shown text; when it is blank, the item itself is shown. The
 * isModalOpened flag is set before the popup is pushed and cleared when the popup page disappears,
 * so a second popup cannot open while one is up.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace IxsaZa.Controls
{
    public class MyPicker : ClearEntry
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IList), typeof(MyPicker), default(IList), propertyChanged: (bindable, oldValue, newValue) =>
        {

        }, defaultBindingMode: BindingMode.TwoWay);
        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public static readonly BindableProperty DisplayMemberProperty = BindableProperty.Create("DisplayMember", typeof(string), typeof(MyPicker), "", defaultBindingMode: BindingMode.TwoWay);
        public string DisplayMember
        {
            get { return (string)GetValue(DisplayMemberProperty); }
            set { SetValue(DisplayMemberProperty, value); }
        }

        /// <summary>
        /// Text follows the selection: with DisplayMember "Name" and an item whose Name is "Bob",
        /// Text becomes "Bob". A missing property, a null property value or a null selection give
        /// an empty string. SelectedItemChanged always reports index 0, not the item's position.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create("SelectedItem", typeof(object), typeof(MyPicker), default(object), propertyChanged: (bindable, oldValue, newValue) =>
        {
            var control = bindable as MyPicker;

            if (string.IsNullOrWhiteSpace(control.DisplayMember) && newValue != null)
            {
                control.Text = newValue.ToString();
            }
            else
            {
                control.Text = newValue?.GetType()?.GetProperty(control.DisplayMember)?.GetValue(newValue, null)?.ToString() ?? "";
            }
            OnSelectedItemChanged(bindable, oldValue, newValue);
        }, defaultBindingMode: BindingMode.TwoWay);
        public object SelectedItem
        {
            get { return (object)GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public event EventHandler<SelectedItemChangedEventArgs> SelectedItemChanged;
        static void OnSelectedItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as MyPicker)?.SelectedItemChanged?.Invoke(bindable, new SelectedItemChangedEventArgs(newValue, 0));
        }

        bool isModalOpened = false;
        /// <summary>
        /// Row height shared by the list and by the frame size calculation.
        /// </summary>
        int lvRowHeight = 45;
        public MyPicker()
        {
            IsPopupType = true;
            TouchAction += ShowPopup;
        }

        public async void ShowPopup(ActionType action)
        {
            if (isModalOpened)
                return;

            // Clear actions from the base control are ignored, so clearing the text does not open
            // the popup.
            if (action == ActionType.Clear)
                return;

            var listViewTemplate = new DataTemplate(() =>
            {
                var resultChatItemStack = new StackLayout
                {
                    Padding = 10,
                    Orientation = StackOrientation.Horizontal
                };

                var nameLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"]
                };
                // Rows bind to the DisplayMember property path, or to the whole item when it is
                // blank, matching how Text is derived.
                if (!string.IsNullOrWhiteSpace(DisplayMember))
                {
                    nameLabel.SetBinding(Label.TextProperty, DisplayMember);
                }
                else
                {
                    nameLabel.SetBinding(Label.TextProperty, ".");
                }

                resultChatItemStack.Children.Add(nameLabel);

                return new ViewCell { View = resultChatItemStack };
            });

            // The ?? applies to the whole product, so a null ItemsSource gives height 0; with 4
            // items the list is 180 high and the frame below 240.
            var listView = new ListView
            {
                ItemsSource = ItemsSource,
                RowHeight = lvRowHeight,
                HeightRequest = lvRowHeight * ItemsSource?.Count ?? 0,
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = listViewTemplate
            };
            // The source type's first generic type argument, or null when it has none.
            var listType = ItemsSource?.GetType()?.GetGenericArguments().FirstOrDefault();
            
            // Setting SelectedItem already updates Text through its property callback; Text is
            // then recomputed here from DisplayMember before the popup closes.
            listView.ItemSelected += async (sd, er) =>
            {
                SelectedItem = listView.SelectedItem;
                if (!string.IsNullOrWhiteSpace(DisplayMember))
                {
                    Text = SelectedItem?.GetType()?.GetProperty(DisplayMember)?.GetValue(SelectedItem, null)?.ToString() ?? "";
                }
                else
                {
                    Text = SelectedItem?.ToString();
                }
                await PopupNavigation.Instance.PopAsync(true);
            };
            var btnCancel = new MyButton()
            {
                Style = (Style)Application.Current.Resources["CancelButton"],
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            btnCancel.Clicked += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            };
            // The extra 60 over the list height leaves room for the cancel button and the padding.
            var frame = new Frame()
            {
                Content = new StackLayout()
                {
                    Children =
                {
                    listView,
                    btnCancel
                }
                },
                BackgroundColor = Color.White,
                Margin = new Thickness(10),
                Padding = new Thickness(10),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 300,
                HeightRequest = (lvRowHeight * ItemsSource?.Count ?? 0) + 60
            };
            var page = new Rg.Plugins.Popup.Pages.PopupPage
            {
                Content = frame
            };
            page.Appearing += async (sd, er) =>
            {
                await Task.Delay(80);
            };
            // Runs when the popup closes by selection or by cancel, releasing the guard for the
            // next touch.
            page.Disappearing += (sd, er) =>
            {
                isModalOpened = false;
            };
            // Set before the await, so a second touch during the push is ignored.
            isModalOpened = true;
            await PopupNavigation.Instance.PushAsync(page);
        }
    }
}

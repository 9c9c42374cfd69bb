/*
 * Emulates toolbar item visibility by adding the item to, or removing it from, the ToolbarItems of
 * the page in FormParent. Changes to IsVisible run the same static handler as the delayed start-up
 * call, then raise IsVisibleChanged. While FormParent is null, every visibility change is ignored.
 */
using IxsaZa.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace IxsaZa.Controls
{
    public class HideableToolbarItem : ToolbarItem
    {
        public ContentPage FormParent { get; set; } = default;

        public HideableToolbarItem()
        {
            InitVisibility();
        }

        /// <summary>
        /// FormParent is still null while the constructor runs, so visibility is applied 100 ms
        /// later. The default false never fires the property callback, so this call is also what
        /// removes an item that starts out in the toolbar but hidden.
        /// </summary>
        private async void InitVisibility()
        {
            await Task.Delay(100);
            OnIsVisibleChanged(this, false, IsVisible);
        }

        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(
            propertyName: "IsVisible",
            returnType: typeof(bool),
            declaringType: typeof(HideableToolbarItem),
            defaultBindingMode: BindingMode.TwoWay,
            defaultValue: false,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                OnIsVisibleChanged(bindable, (bool)oldValue, (bool)newValue);
                (bindable as HideableToolbarItem).IsVisibleChanged?.Invoke(bindable, new EventArgs());
            });
        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }
        public event EventHandler<EventArgs> IsVisibleChanged;

        private static void OnIsVisibleChanged(BindableObject bindable, bool oldvalue, bool newvalue)
        {
            var view = bindable as HideableToolbarItem;
            if (view?.FormParent is null)
                return;

            // On iOS, secondary items stay where they are and are never added or removed.
            if (Device.RuntimePlatform == "iOS" && view.Order == ToolbarItemOrder.Secondary)
                return;

            IList<ToolbarItem> toolbarItems = view.FormParent.ToolbarItems;

            // The Contains checks keep the item from being added twice or removed when absent.
            if (newvalue && !toolbarItems.Contains(view))
            {
                toolbarItems.Add(view);
            }
            else if (!newvalue && toolbarItems.Contains(view))
            {
                toolbarItems.Remove(view);
            }
        }
    }
}

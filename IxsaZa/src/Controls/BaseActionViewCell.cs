/*
 * Builds a list row as a two-column grid: Content fills the star column, and the view created from
 * ContextTemplate sits hidden in the auto column. Gestures on the grid toggle the actions'
 * visibility and forward taps with the row's BindingContext. Both setters remove the previous view
 * before adding the new one, so replacing either keeps one child per column.
 */
using System;
using Xamarin.Forms;

namespace IxsaZa.Controls
{
    /// <summary>
    /// A list cell that shows Content and, after a left swipe, the action buttons of
    /// ContextTemplate beside it (a right swipe hides them again). A tap on Content raises
    /// TappedItem with the row item.
    /// </summary>
    public class BaseActionViewCell : ViewCell
    {
        /// <summary>
        /// Column 1 is Auto, so it takes no width while the actions are hidden and Content gets the
        /// whole row.
        /// </summary>
        private readonly Grid grid = new Grid { ColumnSpacing = 0, ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Auto } } };
        private View content;
        private View actions;
        private DataTemplate contextTemplate;

        public event Action<object> TappedItem;

        public BaseActionViewCell()
        {
            var tap = new TapGestureRecognizer();
            // Reads BindingContext at tap time, so a recycled cell reports the item it currently
            // shows.
            tap.Tapped += (s, e) => TappedItem?.Invoke(BindingContext);
            var swipeLeft = new SwipeGestureRecognizer { Direction = SwipeDirection.Left };
            swipeLeft.Swiped += (s, e) => { if (actions != null) actions.IsVisible = true; };
            var swipeRight = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            swipeRight.Swiped += (s, e) => { if (actions != null) actions.IsVisible = false; };
            grid.GestureRecognizers.Add(tap);
            grid.GestureRecognizers.Add(swipeLeft);
            grid.GestureRecognizers.Add(swipeRight);
            View = grid;
        }

        public View Content
        {
            get => content;
            set
            {
                if (content != null) grid.Children.Remove(content);
                content = value;
                if (content != null) grid.Children.Add(content, 0, 0);
            }
        }

        public DataTemplate ContextTemplate
        {
            get => contextTemplate;
            set
            {
                if (actions != null) grid.Children.Remove(actions);
                contextTemplate = value;
                // Creates one new view per assignment; setting null leaves no actions, and swipes
                // then do nothing.
                actions = (View)contextTemplate?.CreateContent();
                if (actions == null) return;
                actions.IsVisible = false;
                grid.Children.Add(actions, 1, 0);
            }
        }
    }
}

using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

namespace IxsaZa.Droid
{
    /// <summary>
    /// A menu item's icon with a count badge in its corner.
    /// </summary>
    public class BadgeDrawable : Drawable
    {
        public BadgeDrawable(Context context, Drawable icon, string text, Color backgroundColor, Color textColor)
        {
            Icon = icon;
            Text = text;
            BackgroundColor = backgroundColor;
            TextColor = textColor;
        }

        public Drawable Icon { get; }
        public string Text { get; }
        public Color BackgroundColor { get; }
        public Color TextColor { get; }

        public override int IntrinsicWidth => Icon?.IntrinsicWidth ?? -1;
        public override int IntrinsicHeight => Icon?.IntrinsicHeight ?? -1;

        /// <summary>
        /// Puts the badge on the item's icon, replacing an earlier badge.
        /// </summary>
        public static BadgeDrawable SetBadgeText(Context context, IMenuItem item, string text, Color backgroundColor, Color textColor)
        {
            var icon = item.Icon is BadgeDrawable badge ? badge.Icon : item.Icon;
            var drawable = new BadgeDrawable(context, icon, text, backgroundColor, textColor);
            item.SetIcon(drawable);
            return drawable;
        }
    }
}

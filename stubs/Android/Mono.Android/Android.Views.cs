// Stand-in for Android.Views, Android.Views.InputMethods and Android.Widget of Mono.Android: a view
// tree with focus, touch dispatch and clicks, the window of an activity, menus, the soft keyboard,
// text views and toasts.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.StandIn;

namespace Android.Views
{
    public interface IViewParent
    {
    }

    public class View : Java.Lang.Object
    {
        IOnTouchListener _touchListener;
        EventHandler _click;
        bool _focusable;

        public View(Context context) => Context = context;

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public Context Context { get; }

        public int Id { get; set; }

        public IViewParent Parent { get; internal set; }

        public bool Focusable
        {
            get => _focusable;
            set
            {
                _focusable = value;
                if (!value)
                {
                    FocusableInTouchMode = false;
                    if (IsFocused)
                        ClearFocus();
                }
            }
        }

        public bool FocusableInTouchMode { get; set; }

        public bool Clickable { get; set; }

        // Setting a click listener makes the view clickable, as setOnClickListener does.
        public event EventHandler Click
        {
            add { _click += value; Clickable = true; }
            remove { _click -= value; }
        }

        public Drawable Background { get; set; }

        public float Elevation { get; set; }

        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;

        public void Layout(int l, int t, int r, int b)
        {
            Left = l;
            Top = t;
            Right = r;
            Bottom = b;
        }

        public void SetBackgroundResource(int resid)
            => Background = resid == 0 ? null : Context.Resources.GetDrawable(resid, null);

        public void SetOnTouchListener(IOnTouchListener l) => _touchListener = l;

        /// <summary>
        /// ViewGroup does not override this, so a touch on a group goes to the group's own listener
        /// and OnTouchEvent and never to a child. Android's ViewGroup first passes it to the child
        /// under the point.
        /// </summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (_touchListener != null && _touchListener.OnTouch(this, e))
                return true;
            return OnTouchEvent(e);
        }

        // A tap (touch up) on an unfocused view that takes focus in touch mode only focuses it;
        // otherwise it clicks a clickable view.
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            if (!Clickable && !FocusableInTouchMode)
                return false;
            // Any Up on a clickable view clicks, whatever its coordinates and with no Down before
            // it, and Cancel is just consumed. Android clicks only when the press started on the
            // view and ended inside it.
            if (e.Action == MotionEventActions.Up)
            {
                var focusTaken = FocusableInTouchMode && !IsFocused && RequestFocus();
                if (!focusTaken)
                    PerformClick();
            }
            return true;
        }

        public bool PerformClick()
        {
            if (_click == null)
                return false;
            _click(this, EventArgs.Empty);
            return true;
        }

        internal Window AttachedWindow
        {
            get
            {
                View view = this;
                while (view.Parent is View parent)
                    view = parent;
                return (view as Window.DecorViewGroup)?.Window;
            }
        }

        public IBinder WindowToken => AttachedWindow?.Token;

        public bool IsFocused => AttachedWindow?.CurrentFocus == this;

        public virtual bool RequestFocus()
        {
            var window = AttachedWindow;
            // Only Focusable and an attached window are checked here. In touch mode Android also
            // needs FocusableInTouchMode, and it tells the view that loses focus. This stub just
            // overwrites CurrentFocus and calls OnFocusChanged(true) even on a view already
            // focused.
            if (!Focusable || window == null)
                return false;
            window.CurrentFocus = this;
            OnFocusChanged(true);
            return true;
        }

        public virtual void ClearFocus()
        {
            var window = AttachedWindow;
            var focused = window?.CurrentFocus;
            if (focused == null)
                return;
            for (View view = focused; view != null; view = view.Parent as View)
            {
                if (view == this)
                {
                    window.CurrentFocus = null;
                    focused.OnFocusChanged(false);
                    return;
                }
            }
        }

        protected virtual void OnFocusChanged(bool gainFocus)
        {
        }

        public virtual View FindViewById(int id) => Id == id ? this : null;
    }

    public class ViewGroup : View, IViewParent
    {
        readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public void AddView(View child)
        {
            if (child.Parent != null)
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            _children.Add(child);
            child.Parent = this;
        }

        public void RemoveView(View child)
        {
            if (_children.Remove(child))
            {
                child.ClearFocus();
                child.Parent = null;
            }
        }

        public void RemoveAllViews()
        {
            foreach (var child in _children.ToArray())
                RemoveView(child);
        }

        public override View FindViewById(int id)
        {
            if (Id == id)
                return this;
            foreach (var child in _children)
            {
                var found = child.FindViewById(id);
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    public sealed class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            DecorView = new DecorViewGroup(context, this);
        }

        internal sealed class DecorViewGroup : ViewGroup
        {
            public DecorViewGroup(Context context, Window window) : base(context) => Window = window;

            public Window Window { get; }
        }

        internal IBinder Token { get; } = new Binder();

        public View DecorView { get; }

        public View CurrentFocus { get; internal set; }

        public void SetContentView(View view)
        {
            var decor = (ViewGroup)DecorView;
            decor.RemoveAllViews();
            decor.AddView(view);
        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    [Flags]
    public enum MetaKeyStates
    {
        None = 0,
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        float _x, _y;

        MotionEvent()
        {
        }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, MetaKeyStates metaState)
            => new MotionEvent { DownTime = downTime, EventTime = eventTime, Action = action, _x = x, _y = y };

        public long DownTime { get; private set; }
        public long EventTime { get; private set; }
        public MotionEventActions Action { get; private set; }
        public MotionEventActions ActionMasked => Action;
        public int ActionIndex => 0;
        public int PointerCount => 1;

        public float GetX() => _x;
        public float GetY() => _y;

        public float GetX(int pointerIndex) => pointerIndex == 0 ? _x : throw new Java.Lang.IllegalArgumentException("pointerIndex out of range");
        public float GetY(int pointerIndex) => pointerIndex == 0 ? _y : throw new Java.Lang.IllegalArgumentException("pointerIndex out of range");

        public void Recycle()
        {
        }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string TitleFormatted { get; }
        Drawable Icon { get; }
        IMenuItem SetTitle(string title);
        IMenuItem SetIcon(Drawable icon);
    }

    public interface IMenu
    {
        int Size();
        IMenuItem GetItem(int index);
        IMenuItem Add(string title);
        void Clear();
    }

    internal sealed class Menu : Java.Lang.Object, IMenu
    {
        readonly List<IMenuItem> _items = new List<IMenuItem>();

        public int Size() => _items.Count;

        public IMenuItem GetItem(int index)
        {
            if (index < 0 || index >= _items.Count)
                throw new Java.Lang.ArrayIndexOutOfBoundsException("index=" + index + " count=" + _items.Count);
            return _items[index];
        }

        public IMenuItem Add(string title)
        {
            // Each item gets its position as ItemId here; Android's add(title) gives every item
            // the id 0 (Menu.NONE).
            var item = new MenuItem(_items.Count).SetTitle(title);
            _items.Add(item);
            return item;
        }

        public void Clear() => _items.Clear();

        sealed class MenuItem : Java.Lang.Object, IMenuItem
        {
            public MenuItem(int id) => ItemId = id;

            public int ItemId { get; }
            public string TitleFormatted { get; private set; }
            public Drawable Icon { get; private set; }

            public IMenuItem SetTitle(string title)
            {
                TitleFormatted = title;
                return this;
            }

            public IMenuItem SetIcon(Drawable icon)
            {
                Icon = icon;
                return this;
            }
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2,
    }

    public enum ShowFlags
    {
        Implicit = 1,
        Forced = 2,
    }

    // The soft keyboard of the stand-in phone: shown for the text view that asks, hidden when
    // the window it serves asks.
    public sealed class InputMethodManager : Java.Lang.Object
    {
        internal InputMethodManager()
        {
        }

        IBinder _servedWindow;

        // Whether the keyboard is on screen (stand-in: the phone's screen state).
        public bool IsKeyboardShown => _servedWindow != null;

        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            var token = view.WindowToken;
            if (token == null || !view.IsFocused)
                return false;
            _servedWindow = token;
            return true;
        }

        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            // Flags are not read, so ImplicitOnly or NotAlways here hide a keyboard shown with
            // Forced, which Android keeps on screen.
            if (windowToken == null || windowToken != _servedWindow)
                return false;
            _servedWindow = null;
            return true;
        }
    }
}

namespace Android.Widget
{
    using Android.Text;
    using Android.Views;

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class Toast : Java.Lang.Object
    {
        Toast(string text, ToastLength duration)
        {
            Text = text;
            Duration = duration;
        }

        public string Text { get; }

        public ToastLength Duration { get; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text, duration);

        public void Show() => AndroidDevice.RecordToast(this);
    }

    public class TextView : View
    {
        string _text = string.Empty;
        readonly Drawable[] _compound = new Drawable[4];

        public TextView(Context context) : base(context)
        {
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text
        {
            get => _text;
            set
            {
                var before = _text;
                _text = value ?? string.Empty;
                TextChanged?.Invoke(this, new TextChangedEventArgs(_text, 0, before.Length, _text.Length));
            }
        }

        public Android.Text.Method.IKeyListener KeyListener { get; set; }

        public InputTypes InputType { get; set; }

        // Left-to-right layout: start is left, end is right.
        public void SetCompoundDrawablesRelativeWithIntrinsicBounds(int start, int top, int end, int bottom)
        {
            Drawable Load(int id) => id == 0 ? null : Context.Resources.GetDrawable(id, null);
            SetCompoundDrawablesRelativeWithIntrinsicBounds(Load(start), Load(top), Load(end), Load(bottom));
        }

        public void SetCompoundDrawablesRelativeWithIntrinsicBounds(Drawable start, Drawable top, Drawable end, Drawable bottom)
        {
            var drawables = new[] { start, top, end, bottom };
            for (var i = 0; i < 4; i++)
            {
                drawables[i]?.SetBounds(0, 0, drawables[i].IntrinsicWidth, drawables[i].IntrinsicHeight);
                _compound[i] = drawables[i];
            }
        }

        public Drawable[] GetCompoundDrawables() => (Drawable[])_compound.Clone();

        public Drawable[] GetCompoundDrawablesRelative() => (Drawable[])_compound.Clone();
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            Focusable = true;
            FocusableInTouchMode = true;
            Clickable = true;
            KeyListener = new Android.Text.Method.TextKeyListener();
            InputType = InputTypes.ClassText;
        }

        // A text field that takes focus brings up the keyboard.
        protected override void OnFocusChanged(bool gainFocus)
        {
            if (gainFocus && Context.GetSystemService(Context.InputMethodService) is Android.Views.InputMethods.InputMethodManager imm)
                imm.ShowSoftInput(this, Android.Views.InputMethods.ShowFlags.Implicit);
        }
    }
}

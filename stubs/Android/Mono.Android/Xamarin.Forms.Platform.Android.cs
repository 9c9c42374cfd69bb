// Stand-in for Xamarin.Forms.Platform.Android (the Android platform of Xamarin.Forms, which is
// only built for MonoAndroid): Forms.Init, FormsAppCompatActivity, the renderer and effect bases
// the app derives from, and the platform that gives every element of a shown page a renderer, so
// registered renderers get OnElementChanged and effects OnAttached, and answers alerts.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Views;
using Android.Widget;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }

        public ExportRendererAttribute(Type handler, Type target, Type[] supportedVisuals) : base(handler, target, supportedVisuals)
        {
        }
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static Context Context { get; private set; }

        // Sets the platform services of Xamarin.Forms, then registers the renderers, effects and
        // [Dependency] services of the loaded assemblies.
        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
                return;
            Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
            Device.Info = new Platform.Android.AndroidDeviceInfo();
            // The idiom is always Phone in this stub, whereas Xamarin.Forms on Android picks
            // Tablet when the smallest screen width is 600 dp or more.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.ResourcesProvider>();
            // Init registers only these four renderers in this stub, unlike Xamarin.Forms, which
            // registers a renderer for each built-in control, so any other element gets
            // DefaultRenderer unless a loaded assembly exports a renderer for it.
            Registrar.Registered.Register(typeof(VisualElement), typeof(Platform.Android.DefaultRenderer));
            Registrar.Registered.Register(typeof(Entry), typeof(Platform.Android.EntryRenderer));
            Registrar.Registered.Register(typeof(Frame), typeof(Platform.Android.FrameRenderer));
            Registrar.Registered.Register(typeof(NavigationPage), typeof(Platform.Android.NavigationPageRenderer));
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            Platform.Android.Platform.Start();
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// This activity derives from the plain Activity in this stub, whereas the Xamarin.Forms one
    /// derives from AppCompatActivity.
    /// </summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application _application;
        bool _started;

        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            if (application == null)
                throw new ArgumentNullException(nameof(application));
            Application.SetCurrentApplication(application);
            _application = application;
            Platform.Attach(this, application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_application == null)
                return;
            if (!_started)
            {
                _started = true;
                _application.SendStart();
            }
            else
                _application.SendResume();
        }

        protected override void OnStop()
        {
            base.OnStop();
            _application?.SendSleep();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }

        AView View { get; }

        void SetElement(VisualElement element);
    }

    public class FormsViewGroup : ViewGroup
    {
        public FormsViewGroup(Context context) : base(context)
        {
        }
    }

    public class FormsEditText : EditText
    {
        public FormsEditText(Context context) : base(context)
        {
        }
    }

    public abstract class PlatformEffect : PlatformEffect<ViewGroup, AView>
    {
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self)
            => new global::Android.Graphics.Color((byte)(byte.MaxValue * self.R), (byte)(byte.MaxValue * self.G), (byte)(byte.MaxValue * self.B), (byte)(byte.MaxValue * self.A));
    }

    public abstract class VisualElementRenderer<TElement> : FormsViewGroup, IVisualElementRenderer, IEffectControlProvider
        where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        AView IVisualElementRenderer.View => this;

        public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            Element = element;
            if (element != null)
                element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
            EffectUtilities.RegisterEffectControlProvider(this, oldElement, element);
            UpdateLayout();
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
            => ElementChanged?.Invoke(this, e);

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.XProperty.PropertyName || e.PropertyName == VisualElement.YProperty.PropertyName
                || e.PropertyName == VisualElement.WidthProperty.PropertyName || e.PropertyName == VisualElement.HeightProperty.PropertyName)
                UpdateLayout();
        }

        // The element's bounds, in pixels of the stand-in screen.
        protected virtual void UpdateLayout()
        {
            if (Element == null || Element.Width < 0 || Element.Height < 0)
                return;
            var d = AndroidDevice.Density;
            Layout((int)(Element.X * d), (int)(Element.Y * d), (int)((Element.X + Element.Width) * d), (int)((Element.Y + Element.Height) * d));
        }

        protected virtual AView ControlView => null;

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
            {
                platformEffect.SetContainer(this);
                platformEffect.SetControl(ControlView ?? this);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                Element.PropertyChanged -= OnElementPropertyChanged;
                EffectUtilities.UnregisterEffectControlProvider(this, Element);
            }
            base.Dispose(disposing);
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected override AView ControlView => Control;

        protected virtual TNativeView CreateNativeControl() => default(TNativeView);

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
                RemoveView(Control);
            Control = control;
            if (control != null)
            {
                AddView(control);
                control.Layout(0, 0, Width, Height);
            }
        }

        protected override void UpdateLayout()
        {
            base.UpdateLayout();
            Control?.Layout(0, 0, Width, Height);
        }
    }

    // The renderer of elements that no renderer is registered for.
    public class DefaultRenderer : VisualElementRenderer<VisualElement>
    {
        public DefaultRenderer(Context context) : base(context)
        {
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        bool _updating;

        public EntryRenderer(Context context) : base(context)
        {
        }

        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement == null)
            {
                SetNativeControl(CreateNativeControl());
                Control.TextChanged += (sender, args) =>
                {
                    if (!_updating && Element != null && Element.Text != Control.Text)
                        ((IElementController)Element).SetValueFromRenderer(Entry.TextProperty, Control.Text);
                };
            }
            UpdateText();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Entry.TextProperty.PropertyName)
                UpdateText();
        }

        void UpdateText()
        {
            var text = Element?.Text ?? string.Empty;
            if (Control == null || Control.Text == text)
                return;
            _updating = true;
            Control.Text = text;
            _updating = false;
        }
    }

    public class FrameRenderer : VisualElementRenderer<Frame>
    {
        public FrameRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && e.OldElement == null)
                UpdateBackground();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName || e.PropertyName == Frame.CornerRadiusProperty.PropertyName)
                UpdateBackground();
        }

        // The frame draws its own background: the frame's colour with its corner radius.
        void UpdateBackground()
        {
            var drawable = new global::Android.Graphics.Drawables.GradientDrawable();
            if (Element.BackgroundColor != Color.Default)
                drawable.SetColor(Element.BackgroundColor.ToAndroid());
            drawable.CornerRadius = Element.CornerRadius * AndroidDevice.Density;
            Background = drawable;
        }
    }

    // A navigation page shows its current page under an app bar (AndroidX Toolbar) whose menu
    // holds the current page's toolbar items in Priority order.
    public class NavigationPageRenderer : VisualElementRenderer<NavigationPage>
    {
        readonly AndroidX.AppCompat.Widget.Toolbar _toolbar;
        Page _current;

        public NavigationPageRenderer(Context context) : base(context)
        {
            _toolbar = new AndroidX.AppCompat.Widget.Toolbar(context) { Id = AppResources.GetId("Id", "toolbar") };
            AddView(_toolbar);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
        {
            base.OnElementChanged(e);
            UpdateCurrentPage();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == NavigationPage.CurrentPageProperty.PropertyName)
            {
                // A push or pop: the page left behind disappears, the new top page appears.
                _current?.SendDisappearing();
                UpdateCurrentPage();
                _current?.SendAppearing();
            }
        }

        void UpdateCurrentPage()
        {
            if (_current != null)
                ((System.Collections.Specialized.INotifyCollectionChanged)_current.ToolbarItems).CollectionChanged -= OnToolbarItemsChanged;
            _current = Element?.CurrentPage;
            if (_current != null)
                ((System.Collections.Specialized.INotifyCollectionChanged)_current.ToolbarItems).CollectionChanged += OnToolbarItemsChanged;
            UpdateMenu();
        }

        void OnToolbarItemsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) => UpdateMenu();

        void UpdateMenu()
        {
            _toolbar.Title = _current?.Title;
            _toolbar.Menu.Clear();
            if (_current == null)
                return;
            foreach (var item in _current.ToolbarItems.OrderBy(t => t.Priority))
                _toolbar.Menu.Add(item.Text);
        }
    }

    public static class Platform
    {
        static readonly BindableProperty RendererProperty = BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

        static global::Android.App.Activity _activity;

        public static IVisualElementRenderer GetRenderer(VisualElement bindable) => (IVisualElementRenderer)bindable?.GetValue(RendererProperty);

        public static void SetRenderer(VisualElement bindable, IVisualElementRenderer value) => bindable.SetValue(RendererProperty, value);

        // Gives the element and every visual element below it a renderer (the registered one, or
        // the default), attached below the element's renderer.
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var existing = GetRenderer(element);
            if (existing != null)
                return existing;
            var type = Registrar.Registered.GetHandlerTypeForObject(element) ?? typeof(DefaultRenderer);
            var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, context);
            SetRenderer(element, renderer);
            element.IsPlatformEnabled = true;
            renderer.SetElement(element);
            if (element is Page page)
                AndroidDevice.RecordPage(page);
            foreach (var child in ((IElementController)element).LogicalChildren.OfType<VisualElement>())
                AddChild(renderer, CreateRendererWithContext(child, context));
            return renderer;
        }

        static void AddChild(IVisualElementRenderer parent, IVisualElementRenderer child)
        {
            if (parent.View is ViewGroup group && child.View.Parent == null)
                group.AddView(child.View);
        }

        static void Dispose(VisualElement element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren.OfType<VisualElement>())
                Dispose(child);
            var renderer = GetRenderer(element);
            if (renderer == null)
                return;
            (renderer.View.Parent as ViewGroup)?.RemoveView(renderer.View);
            renderer.Dispose();
            element.ClearValue(RendererProperty);
        }

        internal static void Start()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Platform), Page.AlertSignalName, (page, args) => AndroidDevice.ShowAlert(page, args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(Platform), Page.ActionSheetSignalName, (page, args) => AndroidDevice.ShowActionSheet(page, args));
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.Pushed += (sender, e) => ShowOnTop(e.Page);
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.Popped += (sender, e) => Dispose(e.Page);
        }

        // The application's main page fills the activity; pages and views added later below a
        // shown page get their renderers as they come.
        internal static void Attach(global::Android.App.Activity activity, Application application)
        {
            _activity = activity;
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    SetPage(application.MainPage);
            };
            application.DescendantAdded += (sender, e) =>
            {
                if (e.Element is VisualElement element && element.Parent is VisualElement parent && GetRenderer(parent) is IVisualElementRenderer parentRenderer)
                {
                    AddChild(parentRenderer, CreateRendererWithContext(element, activity));
                    if (element is Page page && parent is FlyoutPage flyout)
                    {
                        Appear(page);
                        flyout.ForceLayout();
                    }
                }
            };
            application.DescendantRemoved += (sender, e) =>
            {
                if (e.Element is VisualElement element)
                {
                    (element as Page)?.SendDisappearing();
                    Dispose(element);
                }
            };
            if (application.MainPage != null)
                SetPage(application.MainPage);
        }

        static Page _page;

        static void SetPage(Page page)
        {
            if (_page != null)
            {
                _page.SendDisappearing();
                Dispose(_page);
            }
            _page = page;
            if (page == null)
                return;
            var renderer = CreateRendererWithContext(page, _activity);
            _activity.SetContentView(renderer.View);
            LayoutPage(page);
            Appear(page);
        }

        // A shown page appears, and so do the pages a flyout page shows beside it (a navigation
        // page passes it on to its top page itself).
        static void Appear(Page page)
        {
            page.SendAppearing();
            if (page is FlyoutPage flyout)
            {
                if (flyout.Flyout != null)
                    Appear(flyout.Flyout);
                if (flyout.Detail != null)
                    Appear(flyout.Detail);
            }
        }

        static void ShowOnTop(Page page)
        {
            var renderer = CreateRendererWithContext(page, _activity);
            ((ViewGroup)_activity.Window.DecorView).AddView(renderer.View);
            LayoutPage(page);
        }

        // A flyout page lays its pages out in the bounds its renderer gives them: on a phone the
        // flyout and the detail each take the screen.
        static void LayoutPage(Page page)
        {
            var screen = new Rectangle(0, 0, AndroidDevice.ScreenWidthDp, AndroidDevice.ScreenHeightDp);
            if (page is FlyoutPage flyout)
                ((IFlyoutPageController)flyout).FlyoutBounds = ((IFlyoutPageController)flyout).DetailBounds = screen;
            page.Layout(screen);
        }
    }

    internal sealed class AndroidPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => AndroidDevice.IsInvokeRequired;

        /// <summary>
        /// The theme is always Light in this stub, whereas Xamarin.Forms on Android reads it from
        /// the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => AndroidDevice.Post(action);

        public Ticker CreateTicker() => new AndroidTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();

        /// <summary>
        /// The Crc64 here computes an MD5 digest as lowercase hex, so GetHash and GetMD5Hash give
        /// the same string, unlike Xamarin.Forms, where GetHash gives a CRC-64 hash.
        /// </summary>
        public string GetHash(string input) => Crc64.GetHash(input);

        public string GetMD5Hash(string input) => Crc64.GetHash(input);

        // Text sizes of Android, in scaled pixels.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return typeof(Label).IsAssignableFrom(targetElementType) || typeof(Button).IsAssignableFrom(targetElementType) ? 14 : 18;
            }
        }

        /// <summary>
        /// Every name gives Color.Default in this stub, whereas Xamarin.Forms on Android resolves
        /// its named platform colours.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// The cancellation token is ignored here, unlike Xamarin.Forms, which passes it to the
        /// HTTP request.
        /// </summary>
        public System.Threading.Tasks.Task<System.IO.Stream> GetStreamAsync(Uri uri, System.Threading.CancellationToken cancellationToken)
            => new System.Net.Http.HttpClient().GetStreamAsync(uri);

        /// <summary>
        /// This always throws in this stub, whereas Xamarin.Forms on Android returns the app's
        /// isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("Isolated storage is not available on the stand-in phone.");

        public void OpenUriAction(Uri uri) => AndroidDevice.RecordIntent(new Intent().SetAction("android.intent.action.VIEW " + uri));

        public void StartTimer(TimeSpan interval, Func<bool> callback) => AndroidDevice.StartTimer(interval, callback);

        public void QuitApplication() => AndroidDevice.Activity?.Finish();

        // A view's size as its text or its own size request asks (the stand-in lays out no glyphs).
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Sizes are estimated from the text rather than measured by a native view as in
            // Xamarin.Forms. The width is character count times font size times 0.55, plus 16 of
            // padding for buttons, inputs, pickers and search bars. The height is font size times
            // 1.3 plus that padding. Images, activity indicators, switches and checkboxes are 40
            // square, and the minimum width is capped at 40. For example, a Button "OK" at size 14
            // gives 2 × 14 × 0.55 + 16 = 31.4 wide by 14 × 1.3 + 16 = 34.2 high.
            double fontSize = 14;
            string text = null;
            switch (view)
            {
                case Label label: text = label.Text ?? label.FormattedText?.ToString(); fontSize = label.FontSize; break;
                case Button button: text = button.Text; fontSize = button.FontSize; break;
                case Entry entry: text = string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text; fontSize = entry.FontSize; break;
                case Editor editor: text = editor.Text; fontSize = editor.FontSize; break;
                case Picker picker: text = picker.Title; fontSize = picker.FontSize; break;
                case SearchBar search: text = search.Text ?? search.Placeholder; fontSize = search.FontSize; break;
            }
            var padding = view is Button || view is InputView || view is Picker || view is SearchBar ? 16 : 0;
            var width = (text?.Length ?? 0) * fontSize * 0.55 + padding;
            var height = fontSize * 1.3 + padding;
            if (view is Image || view is ActivityIndicator || view is Switch || view is CheckBox)
                width = height = 40;
            if (!double.IsInfinity(widthConstraint))
                width = Math.Min(width, widthConstraint);
            return new SizeRequest(new Size(width, height), new Size(Math.Min(width, 40), height));
        }
    }

    internal sealed class AndroidDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(AndroidDevice.ScreenWidthDp * AndroidDevice.Density, AndroidDevice.ScreenHeightDp * AndroidDevice.Density);

        public override Size ScaledScreenSize => new Size(AndroidDevice.ScreenWidthDp, AndroidDevice.ScreenHeightDp);

        public override double ScalingFactor => AndroidDevice.Density;
    }

    sealed class AndroidTicker : Ticker
    {
        bool _enabled;

        protected override void EnableTimer()
        {
            _enabled = true;
            AndroidDevice.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (_enabled)
                    SendSignals(-1);
                return _enabled;
            });
        }

        protected override void DisableTimer() => _enabled = false;
    }

    internal sealed class ResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            // These styles carry fixed font sizes in this stub, whereas Xamarin.Forms on Android
            // builds them from the platform's text appearances.
            var resources = new ResourceDictionary();
            resources[Device.Styles.BodyStyleKey] = new Style(typeof(Label));
            resources[Device.Styles.TitleStyleKey] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = 24.0 } } };
            resources[Device.Styles.SubtitleStyleKey] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = 16.0 } } };
            resources[Device.Styles.CaptionStyleKey] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = 12.0 } } };
            resources[Device.Styles.ListItemTextStyleKey] = new Style(typeof(Label));
            resources[Device.Styles.ListItemDetailTextStyleKey] = new Style(typeof(Label));
            return resources;
        }
    }

    static class Crc64
    {
        // A stable hash of a string (used by Forms for cache file names).
        public static string GetHash(string input)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return string.Concat(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }
    }
}

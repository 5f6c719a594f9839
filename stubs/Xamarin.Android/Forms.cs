// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android and Forms.Init): it
// gives the real Xamarin.Forms package the services it needs to run without a device, registers the
// renderers exported with ExportRenderer, and hosts a renderer's native view in a ViewGroup.
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using SkiaSharp;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Android.App.Application.Context = activity;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo(activity.Resources.DisplayMetrics);
            // Always the phone idiom, where the real Forms.Init picks tablet from the screen's
            // size.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }

        class ResourcesProvider : ISystemResourcesProvider
        {
            /// <summary>
            /// An empty dictionary, where the real provider supplies the styles behind
            /// Device.Styles.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class AndroidDeviceInfo : DeviceInfo
        {
            readonly Android.Util.DisplayMetrics metrics;

            public AndroidDeviceInfo(Android.Util.DisplayMetrics metrics)
            {
                this.metrics = metrics;
            }

            public override Size PixelScreenSize => new Size(metrics.WidthPixels, metrics.HeightPixels);
            public override Size ScaledScreenSize => new Size(metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density);
            public override double ScalingFactor => metrics.Density;
        }

        /// <summary>There is one thread here and no animation clock, so work runs at once and tickers do not tick.</summary>
        class AndroidPlatformServices : IPlatformServices
        {
            static readonly HttpClient http = new HttpClient();

            public bool IsInvokeRequired => false;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;
            /// <summary>
            /// Runs the action at once on the calling thread, where the real service posts it to
            /// the main looper.
            /// </summary>
            public void BeginInvokeOnMainThread(Action action) => action();
            public Ticker CreateTicker() => new IdleTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) => string.Concat(MD5.HashData(System.Text.Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            /// <summary>
            /// Every size but Micro and Large gives 14, and the element type and useOldSizes are
            /// ignored; the real Android service gives Medium and the newer named sizes values of
            /// their own.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size == NamedSize.Micro ? 10 : size == NamedSize.Large ? 22 : 14;
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
            /// <summary>
            /// Throws, where the real service returns the app's isolated storage.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri)
            {
            }
            public void QuitApplication()
            {
            }

            /// <summary>
            /// The callback runs on a thread-pool thread, first after one interval, not on the main
            /// thread as it does on Android.
            /// </summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(o =>
                {
                    if (!callback())
                    {
                        timer.Dispose();
                    }
                }, null, interval, interval);
            }

            /// <summary>A Label measures its text; other views ask for no size of their own.</summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                if (view is Label label && !string.IsNullOrEmpty(label.Text))
                {
                    using (var font = new SKFont(SKTypeface.Default, (float)(label.FontSize > 0 ? label.FontSize : 14)))
                    {
                        return new SizeRequest(new Size(font.MeasureText(label.Text), font.Spacing));
                    }
                }
                return new SizeRequest(Size.Zero);
            }
        }

        class IdleTicker : Ticker
        {
            protected override void EnableTimer()
            {
            }

            protected override void DisableTimer()
            {
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroidColor(this Color self)
        {
            return global::Android.Graphics.Color.Argb((int)(255 * self.A), (int)(255 * self.R), (int)(255 * self.G), (int)(255 * self.B));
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

    public interface IVisualElementRenderer : IRegisterable
    {
        global::Android.Views.View View { get; }
        void SetElement(VisualElement element);
    }

    /// <summary>Hosts the native control as its only child, sized to the renderer.</summary>
    public class ViewRenderer<TElement, TNativeView> : global::Android.Views.ViewGroup, IVisualElementRenderer
        where TElement : View where TNativeView : global::Android.Views.View
    {
        /// <summary>A renderer without a Context constructor gets the one Forms.Init was given.</summary>
        protected ViewRenderer() : this(Forms.Context)
        {
        }

        public ViewRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }
        public TNativeView Control { get; private set; }
        public global::Android.Views.View View => this;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null)
            {
                old.PropertyChanged -= OnElementPropertyChanged;
            }
            Element = (TElement)element;
            Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        /// <summary>Makes the application the running one; the launcher lays out its MainPage.</summary>
        protected void LoadApplication(Application application)
        {
            Application.Current = application;
        }
    }

    public interface IImageSourceHandler
    {
        Task<global::Android.Graphics.Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default);
    }

    public class FileImageSourceHandler : IImageSourceHandler
    {
        public Task<global::Android.Graphics.Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default)
        {
            // Opens the path directly and ignores the token; the real handler first looks the name
            // up among the app's drawable resources.
            using (var stream = File.OpenRead(((FileImageSource)imagesource).File))
            {
                return Task.FromResult(global::Android.Graphics.BitmapFactory.DecodeStream(stream));
            }
        }
    }

    public class StreamImagesourceHandler : IImageSourceHandler
    {
        public async Task<global::Android.Graphics.Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default)
        {
            using (var stream = await ((IStreamImageSource)imagesource).GetStreamAsync(cancelationToken))
            {
                return global::Android.Graphics.BitmapFactory.DecodeStream(stream);
            }
        }
    }

    public class ImageLoaderSourceHandler : StreamImagesourceHandler
    {
    }
}

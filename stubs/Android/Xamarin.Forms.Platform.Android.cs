// Stand-in for Xamarin.Forms' Android platform (Forms.Init, FormsAppCompatActivity and the
// WebView renderer), which needs the Android workload. Web views "load" a page by raising
// Navigating, then Navigated, as the renderer does; each page the screen shows is printed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
        {
            var services = new Platform.Android.PlatformServices();
            Device.PlatformServices = services;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(services);
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        /// <summary>Held while the screen changes: App may set its MainPage from another thread.</summary>
        public static readonly object Screen = new object();
        static readonly Dictionary<WebView, List<string>> History = new Dictionary<WebView, List<string>>();
        static Application application;

        public static Page Page => application.MainPage;

        protected void LoadApplication(Application app)
        {
            application = app;
            app.PropertyChanged += (sender, e) =>
            {
                if (sender == application && e.PropertyName == nameof(Application.MainPage))
                    Show();
            };
            Show();
        }

        public static IEnumerable<WebView> WebViews() => ((IElementController)Page).Descendants().OfType<WebView>();

        static void Show()
        {
            lock (Screen)
                foreach (WebView view in WebViews())
                {
                    History[view] = new List<string>();
                    view.PropertyChanged += (sender, e) =>
                    {
                        if (e.PropertyName == nameof(WebView.Source))
                            LoadSource(view);
                    };
                    ((IWebViewController)view).GoBackRequested += (sender, e) => GoBack(view);
                    LoadSource(view);
                }
        }

        static void LoadSource(WebView view)
        {
            if (view.Source is UrlWebViewSource source)
                Load(view, source.Url);
        }

        public static void Load(WebView view, string url, WebNavigationEvent navigationEvent = WebNavigationEvent.NewPage)
        {
            var controller = (IWebViewController)view;
            var navigating = new WebNavigatingEventArgs(navigationEvent, new UrlWebViewSource { Url = url }, url);
            controller.SendNavigating(navigating);
            if (navigating.Cancel)
                return;

            List<string> history = History[view];
            if (history.LastOrDefault() != url)
                history.Add(url);
            controller.SendNavigated(new WebNavigatedEventArgs(navigationEvent, navigating.Source, url, WebNavigationResult.Success));
            // Printing each page a visible view loads is stub-only output that the tests read; a
            // real renderer prints nothing.
            if (view.IsVisible)
                Console.WriteLine("shows " + url);
        }

        static void GoBack(WebView view)
        {
            List<string> history = History[view];
            if (history.Count < 2)
                return;
            history.RemoveAt(history.Count - 1);
            Load(view, history.Last(), WebNavigationEvent.Back);
        }
    }

    class PlatformServices : IPlatformServices, ISystemResourcesProvider
    {
        /// <summary>
        /// This stub reports no need to invoke and runs each action at once on the calling thread,
        /// where the real Android services post it to the main looper.
        /// </summary>
        public bool IsInvokeRequired => false;
        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => action();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        /// <summary>
        /// Prints the address where the real Android services start a view intent.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("system browser opens " + uri);

        /// <summary>
        /// These members throw in this stub; the real Android services implement them.
        /// </summary>
        public Ticker CreateTicker() => throw new NotSupportedException();
        public string GetHash(string input) => throw new NotSupportedException();
        public string GetMD5Hash(string input) => throw new NotSupportedException();
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => throw new NotSupportedException();
        public Color GetNamedColor(string name) => throw new NotSupportedException();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
        public void QuitApplication() => throw new NotSupportedException();
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();
    }
}

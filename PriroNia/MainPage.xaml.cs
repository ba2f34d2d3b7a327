/*
 * Hosts the portal in a WebView and shows a second WebView with a local logo-and-spinner page
 * while portal pages load. The constructor picks the start URL, appends a PlayerId query parameter
 * and stacks both views. The Navigating and Navigated handlers swap which view is visible. They
 * send target=blank links to the system browser and record the last portal page in sonUrl, so the
 * in-app view can go back to it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Xamarin.Essentials;

using System.Net.Http;

using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace PriroNia
{    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        WebView browser;
        WebView browserLoading;
        string baseUrl = "https://app.webportal.example/";

        string sonUrl = "";

        public MainPage(string NewUrl, string PlayerId)
        {
            InitializeComponent();
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);

            string url = baseUrl;

            // A notification URL replaces baseUrl only if IsPortalUrl accepts it.
            if (NewUrl != null && IsPortalUrl(NewUrl))
            {
                url = NewUrl;
            }

            if(PlayerId != null)
            {
                if(url.Contains("?"))
                {
                    url = url + "&PlayerId=" + PlayerId;
                }
                else
                    url = url + "?PlayerId=" + PlayerId;
            }

            browserLoading = new WebView { Source = GetLoader(), IsVisible = true, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
            browser = new WebView { Source = url, IsVisible = false, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };

            browser.Navigating += webOnNavigating;
            browser.Navigated += webOnNavigated;

            var stackLayoutMain = new StackLayout();
            stackLayoutMain.Children.Add(browser);
            stackLayoutMain.Children.Add(browserLoading);
            stackLayoutMain.BackgroundColor = Color.White;

            Content = stackLayoutMain;
        }

        private void webOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            // Case-insensitive match anywhere in the URL. The link opens in the system browser,
            // the view reloads the last recorded portal page, and its own navigation is cancelled.
            if(e.Url.ToLower().Contains("target=blank"))
            {
                Device.OpenUri(new Uri(e.Url));

                browser.Source = sonUrl;

                e.Cancel = true;
            }
            else
            {
                // Portal pages without modal=1 hide the view behind the loader until Navigated
                // fires.
                if (e.Url.ToLower().StartsWith(baseUrl) && !e.Url.ToLower().Contains("modal=1"))
                {
                    browserLoading.IsVisible = true;
                    browser.IsVisible = false;

                    e.Cancel = false;
                }
            }
        }

        private void webOnNavigated(object sender, WebNavigatedEventArgs e)
        {
            // Runs for every completed navigation, so the view is shown again even when the loader
            // was never raised.
            browserLoading.IsVisible = false;
            browser.IsVisible = true;

            if (e.Url.ToLower().StartsWith(baseUrl) && !e.Url.ToLower().Contains("modal=1"))
            {
                sonUrl = e.Url;
            }
        }

        public bool isNet()
        {
            return true;
        }

        private bool IsPortalUrl(string candidate)
        {
            Uri baseUri = new Uri(baseUrl);
            return Uri.TryCreate(candidate, UriKind.Absolute, out Uri uri)
                && string.Equals(uri.Scheme, baseUri.Scheme, StringComparison.OrdinalIgnoreCase)
                && string.Equals(uri.Host, baseUri.Host, StringComparison.OrdinalIgnoreCase)
                && uri.Port == baseUri.Port;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes Back, so the page is not popped. It only moves back in the
            // WebView history.
            browser.GoBack();
            return true;
        }

        public HtmlWebViewSource GetLoader()
        {
            HtmlWebViewSource html = new HtmlWebViewSource();

            html.Html = "<html><head><meta charset='utf-8' /><meta name='viewport' content='width=device-width, initial-scale=1, maximum-scale=1, user-scalable=no' /></head><body><table style='margin: auto;height: 100%;text-align:center;'><tr><td><img src='" + baseUrl + "/img/logo.png'  style='width:200px;' /><br /><br /><img src='" + baseUrl + "/img/loading.gif' style='width:30px;' /></td></tr></table></body></html>";

            return html;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using OneSignalSDK.DotNet;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace PriroNia.Tests
{
    /// <summary>
    /// The app as the device runs it: the launcher activity started by stubs/Android, device
    /// events through Device.Deliver, and what the screen shows read from its printed lines.
    /// </summary>
    public class JobTests
    {
        const string Base = "https://app.webportal.example/";
        readonly StringWriter screen = new StringWriter();

        public JobTests()
        {
            // Each test instance gets a fresh writer, so Shown and the output marks see only this
            // test's lines.
            Console.SetOut(screen);
        }

        static string Id => OneSignal.User.PushSubscription.Id;
        static string Home => Base + "?PlayerId=" + Id;
        static WebView Portal => FormsAppCompatActivity.WebViews().First();
        static WebView Loader => FormsAppCompatActivity.WebViews().Last();
        string Shown => screen.ToString().Split('\n').Last(line => line.StartsWith("shows ")).Substring(6).Trim();

        static void Tap(string url) => Android.Device.Deliver("tap " + url);

        /// <summary>Launches the app and waits until App's rebuilt MainPage has loaded.</summary>
        static void Start()
        {
            Activity.Launch();
            Page first = FormsAppCompatActivity.Page;
            // SpinUntil returns false after 5000 ms, so a page that never appears fails the assert
            // instead of hanging.
            Assert.True(SpinWait.SpinUntil(() => FormsAppCompatActivity.Page != first && Portal.IsVisible, 5000));
        }

        [Fact]
        public void StartHoldsThePortalAtTheAddressWithThePushIdBehindTheLoader()
        {
            // Show locks Screen as well, so while this thread holds it the new MainPage cannot
            // load its web views, and the asserts see the page before loading.
            lock (FormsAppCompatActivity.Screen)
            {
                Activity.Launch();
                Page first = FormsAppCompatActivity.Page;
                Assert.True(SpinWait.SpinUntil(() => FormsAppCompatActivity.Page != first, 5000));

                // App's new MainPage, before the device has loaded it.
                Assert.Equal(Color.Black, FormsAppCompatActivity.Page.BackgroundColor);
                Assert.True(Loader.IsVisible);
                Assert.False(Portal.IsVisible);
                Assert.Equal(Home, ((UrlWebViewSource)Portal.Source).Url);
                // The page present right after launch already points its first web view at the
                // same address.
                Assert.Equal(Home, ((UrlWebViewSource)((IElementController)first).Descendants().OfType<WebView>().First().Source).Url);
            }
            // Once the lock is released, Show can load the views; the portal must then take over
            // from the loader.
            Assert.True(SpinWait.SpinUntil(() => Portal.IsVisible && !Loader.IsVisible, 5000));
            // By now Id is no longer empty.
            Assert.NotEqual(Base + "?PlayerId=", Home);
        }

        [Fact]
        public void OnlyFullPortalPagesHideThePortalWhileLoadingAndAreRemembered()
        {
            Start();
            var portalVisibleWhileLoading = new List<bool>();
            // Records, at each Navigating, whether the portal was showing over the loader.
            Portal.Navigating += (sender, e) => portalVisibleWhileLoading.Add(Portal.IsVisible && !Loader.IsVisible);

            Tap(Base + "news");
            Assert.True(Portal.IsVisible && !Loader.IsVisible);
            Tap(Base + "form?MODAL=1");
            Tap("https://elsewhere.example/");
            // Only the plain portal page hides the portal; the MODAL=1 page and the other host
            // leave it showing.
            Assert.Equal(new[] { false, true, true }, portalVisibleWhileLoading);

            Tap(Base + "doc?target=blank");
            Assert.Equal(Base + "news", Shown);
        }

        [Fact]
        public void ATargetBlankLinkOpensInTheSystemBrowserAndThePortalReturns()
        {
            Start();
            Tap(Base + "news");
            // Marks the output length so Substring keeps only what this single tap printed.
            int mark = screen.ToString().Length;
            Tap(Base + "doc?Target=Blank");

            // Nothing shows the link itself: the portal view loads the last full portal page again.
            Assert.Equal($"system browser opens {Base}doc?Target=Blank\nshows {Base}news\n", screen.ToString().Substring(mark));
        }

        [Fact]
        public void ANotificationLinkOpensOnTheNextPageOnlyWhenItIsThePortals()
        {
            Start();
            Android.Device.Deliver("notification " + Base + "offer?id=7");
            // A link that already has a query gets "&PlayerId=" appended, while "offer" with no
            // query gets "?PlayerId=".
            Assert.Equal(Base + "offer?id=7&PlayerId=" + Id, Shown);
            Android.Device.Deliver("notification " + Base + "offer");
            Assert.Equal(Base + "offer?PlayerId=" + Id, Shown);

            // A different scheme, host or port each leave the portal at Home.
            foreach (string other in new[] { "http://app.webportal.example/offer", "https://elsewhere.example/offer", "https://app.webportal.example:8443/offer" })
            {
                Android.Device.Deliver("notification " + other);
                Assert.Equal(Home, Shown);
            }
        }

        [Fact]
        public void TheBackButtonStaysInTheAppAndStepsBackInThePortal()
        {
            Start();
            Tap(Base + "news");

            // True means the page handled the press, so the app stays open and the portal steps
            // back from news to Home.
            Assert.True(FormsAppCompatActivity.Page.SendBackButtonPressed());
            Assert.Equal(Home, Shown);
        }
    }
}

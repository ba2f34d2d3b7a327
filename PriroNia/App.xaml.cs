/*
 * Starts OneSignal push notifications, asks for notification permission and reads the push
 * subscription id, then builds MainPage from that id and the static url. If the first read gives
 * an empty id, it blocks and reads again. DelayActionAsync then polls every 500 ms and rebuilds
 * MainPage once an id appears or its counter passes 6. The static url is written only by the
 * notification click handler and read only when a MainPage is constructed, so a click changes the
 * start page only if a page is built after it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using OneSignalSDK.DotNet;
using OneSignalSDK.DotNet.Core;
using OneSignalSDK.DotNet.User;
using OneSignalSDK.DotNet.Core.Notifications;

namespace PriroNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        static string url;
        string oneSignalId = "";

        /// <summary>
        /// Counts DelayActionAsync calls and bounds the polling in its stop condition.
        /// </summary>
        int intCheckOS = 0;

        public App()
        {
            InitializeComponent();
            ProjectStart();
        }

        void ProjectStart()
        {
            try
            {
                OneSignal.Initialize("YOUR_ONESIGNAL_APP_ID");
                OneSignal.Notifications.RequestPermissionAsync(true);


                oneSignalId = OneSignal.User.PushSubscription.Id;
                try
                {
                    OneSignal.Notifications.Clicked += NotificationOpenedResult;
                }
                catch (Exception err) { }
            }
            catch (Exception err)
            {
                oneSignalId = "";
            }

            if (oneSignalId == "")
            {
                try
                {
                    // Blocks the constructor's thread for two seconds before reading the id again.
                    Task.Delay(2000).Wait();
                    oneSignalId = OneSignal.User.PushSubscription.Id;
                }
                catch (Exception err)
                {
                    oneSignalId = "";
                }
            }

            try
            {
                DelayActionAsync(500);
            }
            catch (Exception err) { }

            // Shows a page at once with whatever id is known, and DelayActionAsync may replace it
            // later.
            MainPage = new MainPage(url, oneSignalId);
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }
        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }

        void NotificationOpenedResult(object sender, NotificationClickedEventArgs e)
        {
            try
            {
                IDictionary<string, object> additionalData = e.Notification.AdditionalData;

                if (additionalData != null)
                {
                    if (additionalData.ContainsKey("param"))
                    {
                        // Only a notification whose additional data has a "param" key changes url,
                        // and the value is converted to a string.
                        url = Convert.ToString(additionalData["param"]);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task DelayActionAsync(int delay)
        {
            intCheckOS++;
            await Task.Delay(delay);

            try
            {
                oneSignalId = OneSignal.User.PushSubscription.Id;
            }
            catch (Exception err)
            {
                oneSignalId = "";
            }

            // Stops on a non-null, non-empty id or on the seventh call. The counter is 1 on the
            // first call and reaches 7 after six retries, about 3.5 s of waiting in all.
            if (intCheckOS > 6 || (oneSignalId != "" && oneSignalId != null))
            {
                MainPage = new MainPage(url, oneSignalId);
            }
            else
            {
                DelayActionAsync(500);
            }
        }
    }
}

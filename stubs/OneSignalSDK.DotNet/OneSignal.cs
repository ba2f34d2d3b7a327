// Stand-in for the OneSignal push SDK (OneSignalSDK.DotNet), which no registry here serves.
// It plays the service for one device: only the members that App calls, plus Open, through
// which the device stand-in (stubs/Android) delivers a tapped notification.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using OneSignalSDK.DotNet.Core.Notifications;
using OneSignalSDK.DotNet.User;

namespace OneSignalSDK.DotNet
{
    public static class OneSignal
    {
        internal static string AppId;
        internal static DateTime Loaded;

        public static NotificationsManager Notifications { get; } = new NotificationsManager();
        public static UserManager User { get; } = new UserManager();

        public static void Initialize(string appId)
        {
            AppId = appId;
            Loaded = DateTime.UtcNow.AddSeconds(1);
        }
    }
}

namespace OneSignalSDK.DotNet.Core.Notifications
{
    public class NotificationsManager
    {
        internal bool Asked;

        public event EventHandler<NotificationClickedEventArgs> Clicked;

        public Task<bool> RequestPermissionAsync(bool fallbackToSettings)
        {
            Asked = true;
            return Task.FromResult(true);
        }

        /// <summary>The user taps a notification that carries additionalData.</summary>
        public void Open(IDictionary<string, object> additionalData)
        {
            Clicked?.Invoke(this, new NotificationClickedEventArgs { Notification = new Notification { AdditionalData = additionalData } });
        }
    }

    public class NotificationClickedEventArgs : EventArgs
    {
        public Notification Notification { get; internal set; }
    }

    public class Notification
    {
        public IDictionary<string, object> AdditionalData { get; internal set; }
    }
}

namespace OneSignalSDK.DotNet.User
{
    public class UserManager
    {
        public PushSubscription PushSubscription { get; } = new PushSubscription();
    }

    public class PushSubscription
    {
        string id;

        /// <summary>
        /// Empty until the app has asked for permission and, on each start, until the subscription
        /// has loaded a second after Initialize; the id itself is kept.
        /// </summary>
        public string Id => OneSignal.AppId != null && OneSignal.Notifications.Asked && DateTime.UtcNow >= OneSignal.Loaded ? id ?? (id = Guid.NewGuid().ToString()) : "";
    }
}

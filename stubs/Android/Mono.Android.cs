// Stand-in for Mono.Android and the phone it runs on: no Android workload or device is on these
// machines. Only what the head uses, plus the device: Main starts the launcher activity, then
// takes one device event a line from standard input (see Device.Deliver).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using OneSignalSDK.DotNet;
using Xamarin.Forms.Platform.Android;

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.OS
{
    public class Bundle { }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Activity
    {
        protected virtual void OnCreate(OS.Bundle savedInstanceState) { }

        /// <summary>Brings up the activity marked MainLauncher, as a fresh start does.</summary>
        public static void Launch()
        {
            var type = typeof(Activity).Assembly.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            ((Activity)Activator.CreateInstance(type)).OnCreate(null);
        }
    }
}

namespace Android
{
    public static class Device
    {
        public static void Main()
        {
            Activity.Launch();
            for (string line; (line = Console.ReadLine()) != null;)
                Deliver(line);
        }

        /// <summary>One event: "tap URL", "back" or "notification URL".</summary>
        public static void Deliver(string line)
        {
            string[] words = line.Split(' ');
            lock (FormsAppCompatActivity.Screen)
            {
                if (words.Length == 2 && words[0] == "tap")
                    FormsAppCompatActivity.Load(FormsAppCompatActivity.WebViews().First(view => view.IsVisible), words[1]);
                else if (line == "back")
                    FormsAppCompatActivity.Page.SendBackButtonPressed();
                else if (words.Length == 2 && words[0] == "notification")
                {
                    OneSignal.Notifications.Open(new Dictionary<string, object> { ["param"] = words[1] });
                    Activity.Launch();
                }
                else
                    Console.WriteLine("events: tap URL | back | notification URL");
            }
        }
    }
}

// Stand-in for Mono.Android, the Android SDK bindings: no Android device or workload can be had
// here. It holds only the members this app calls: the activity the launcher starts, the process
// calls that close the app, and what the head's resource designer needs.
using System;

namespace Android.Content
{
    public class Context
    {
    }
}

namespace Android.App
{
    public class Activity : Android.Content.Context
    {
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public static class Process
    {
        public static int MyPid()
        {
            return System.Diagnostics.Process.GetCurrentProcess().Id;
        }

        /// <summary>Ends the process with that id at once, as Android's SIGKILL does.</summary>
        public static void KillProcess(int pid)
        {
            Console.Out.Flush();
            System.Diagnostics.Process.GetProcessById(pid).Kill();
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// On Android this rewrites the ids of library resources; an app with no library
        /// resources, as here, has none to rewrite.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace lynx.TalroDor
{
    /// <summary>
    ///     Lists the apps of the Android device through adb and keeps the current one
    /// </summary>
    public static class ADBManager
    {
        public static ObservableCollection<string> m_apps = new ObservableCollection<string>();

        private static List<IAppsObserver> m_observers = new List<IAppsObserver>();

        private static string m_currentApp = null;

        public static void AddAppsObserver(IAppsObserver observer)
        {
            m_observers.Add(observer);
        }

        /// <summary>
        ///     Refills the list with the device's packages whose name contains the filter.
        ///     Returns whether any app is listed.
        /// </summary>
        public static bool RefreshLynxApps()
        {
            // Clearing the list makes the combo box select nothing, which resets the current app
            string previousApp = m_currentApp;
            string filter = ConfigManager.Instance.Filter;

            Process adb = new Process();
            adb.StartInfo.FileName = "adb";
            adb.StartInfo.Arguments = "shell pm list packages";
            adb.StartInfo.UseShellExecute = false;
            adb.StartInfo.RedirectStandardOutput = true;
            adb.StartInfo.CreateNoWindow = true;
            adb.Start();
            string output = adb.StandardOutput.ReadToEnd();
            adb.WaitForExit();

            m_apps.Clear();
            foreach (string line in output.Split('\n'))
            {
                string name = line.Trim();
                if (name.StartsWith("package:"))
                {
                    name = name.Substring("package:".Length);
                    if (name.Contains(filter))
                        m_apps.Add(name);
                }
            }
            System.Console.WriteLine("{0} apps found", m_apps.Count);

            if (m_apps.Count == 0)
                return false;

            int index = Math.Max(m_apps.IndexOf(previousApp), 0);
            foreach (IAppsObserver observer in m_observers)
            {
                observer.OnItemsUpdated(index);
            }
            return true;
        }

        /// <summary>
        ///     Sets and saves the filter, and tells the observers
        /// </summary>
        public static void UpdateFilter(string filter)
        {
            ConfigManager.Instance.Filter = filter;
            ConfigManager.Instance.Save();
            foreach (IAppsObserver observer in m_observers)
            {
                observer.OnFilterUpdated(filter);
            }
        }

        /// <summary>
        ///     Keeps the current app and tells the observers
        /// </summary>
        public static void UpdateCurrentApp(string appName)
        {
            m_currentApp = appName;
            foreach (IAppsObserver observer in m_observers)
            {
                observer.OnItemsUpdated(appName);
            }
        }
    }
}

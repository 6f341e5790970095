/*
 * Drives the static ADBManager through its public calls and checks what a Recorder observer hears.
 * Device writes a package list to a temp file and sets ADB_PACKAGES to its path, the input that
 * RefreshLynxApps reads through adb. Each test's constructor registers a fresh Recorder and resets
 * the filter, and the static constructor adds one list handler that stands in for the combo box.
 * Asserts mostly read the last recorded call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using lynx.TalroDor;
using Xunit;

namespace TalroDor.Tests
{
    /// <summary>
    ///     Records what ADBManager tells its observers
    /// </summary>
    class Recorder : IAppsObserver
    {
        /// <summary>
        /// Holds an int for a list refresh, a name for a current-app change and a
        /// "filter:"-prefixed string for a filter change, so the overloads can be told apart.
        /// </summary>
        public List<object> Calls = new List<object>();

        public void OnItemsUpdated(int itemIndex) => Calls.Add(itemIndex);

        public void OnItemsUpdated(string itemName) => Calls.Add(itemName);

        public void OnFilterUpdated(string filterName) => Calls.Add("filter:" + filterName);
    }

    /// <summary>
    ///     Runs ADBManager against stubs/adb (on PATH) with a package list written here.
    ///     One class: the state is static, so the tests run one after the other.
    /// </summary>
    public class ADBManagerTests
    {
        readonly Recorder m_recorder = new Recorder();

        /// <summary>
        /// A static constructor runs once, so this handler is added once, although a new instance
        /// is made for each test.
        /// </summary>
        static ADBManagerTests()
        {
            // As the combo box does, a cleared list resets the current app
            ADBManager.m_apps.CollectionChanged += (s, e) =>
            {
                // RefreshLynxApps clears m_apps first, so this nulls the current app, which is why
                // it saves previousApp before clearing.
                if (ADBManager.m_apps.Count == 0)
                    ADBManager.UpdateCurrentApp(null);
            };
        }

        public ADBManagerTests()
        {
            ADBManager.AddAppsObserver(m_recorder);
            // Another test saves "chrome" to the shared settings, so without this reset the
            // results would depend on test order.
            ADBManager.UpdateFilter("lynx");
        }

        static void Device(params string[] packages)
        {
            string path = Path.Combine(Path.GetTempPath(), "talrodor-packages.txt");
            File.WriteAllLines(path, packages);
            Environment.SetEnvironmentVariable("ADB_PACKAGES", path);
        }

        [Fact]
        public void RefreshListsMatchingAppsAndKeepsTheCurrentOne()
        {
            Device("com.android.chrome", "com.lynx.a", "com.lynx.b");
            Assert.True(ADBManager.RefreshLynxApps());
            Assert.Equal(new[] { "com.lynx.a", "com.lynx.b" }, ADBManager.m_apps);
            // No app is current yet, so IndexOf(null) gives -1 and Math.Max turns it into 0.
            Assert.Equal(0, m_recorder.Calls[m_recorder.Calls.Count - 1]);

            ADBManager.UpdateCurrentApp("com.lynx.b");
            Device("com.lynx.0", "com.lynx.a", "com.lynx.b");
            Assert.True(ADBManager.RefreshLynxApps());
            // "com.lynx.b" is now at index 2, found through previousApp.
            Assert.Equal(2, m_recorder.Calls[m_recorder.Calls.Count - 1]);

            Device("com.lynx.0", "com.lynx.a");
            Assert.True(ADBManager.RefreshLynxApps());
            // "com.lynx.b" has gone, so IndexOf gives -1, which becomes 0.
            Assert.Equal(0, m_recorder.Calls[m_recorder.Calls.Count - 1]);
        }

        [Fact]
        public void RefreshWithNoMatchOrNoDeviceGivesAnEmptyList()
        {
            Device("com.android.chrome");
            Assert.False(ADBManager.RefreshLynxApps());
            Assert.Empty(ADBManager.m_apps);

            Environment.SetEnvironmentVariable("ADB_PACKAGES", "/nonexistent");
            Assert.False(ADBManager.RefreshLynxApps());
            Assert.Empty(ADBManager.m_apps);
        }

        [Fact]
        public void UpdateFilterSavesItAndTellsTheObservers()
        {
            ADBManager.UpdateFilter("chrome");
            Assert.Equal("chrome", ConfigManager.Instance.Filter);
            Assert.Equal("filter:chrome", m_recorder.Calls[m_recorder.Calls.Count - 1]);
            Assert.Contains("<Filter>chrome</Filter>", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "settings.xml")));
            Device("com.android.chrome", "com.lynx.a");
            Assert.True(ADBManager.RefreshLynxApps());
            // The filter matches by Contains, so only "com.android.chrome" is kept.
            Assert.Equal(new[] { "com.android.chrome" }, ADBManager.m_apps);
        }

        [Fact]
        public void UpdateCurrentAppTellsTheObservers()
        {
            ADBManager.UpdateCurrentApp("com.lynx.a");
            Assert.Equal("com.lynx.a", m_recorder.Calls[m_recorder.Calls.Count - 1]);
        }
    }
}

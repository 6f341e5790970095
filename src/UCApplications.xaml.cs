using System.Windows.Controls;
using System.Windows;

namespace TalroDor
{
    /// <summary>
    /// Logique d'interaction pour UCApplications.xaml
    /// </summary>
    public partial class UCApplications : UserControl, lynx.TalroDor.IAppsObserver
    {
        public UCApplications()
        {
            InitializeComponent();

            cbApplis.ItemsSource = lynx.TalroDor.ADBManager.m_apps;

            tbFilter.Text = lynx.TalroDor.ConfigManager.Instance.Filter;
            System.Console.WriteLine(lynx.TalroDor.ConfigManager.Instance.Filter);
            // Place this instance as an observer
            lynx.TalroDor.ADBManager.AddAppsObserver(this);
        }

        /// <summary>
        ///     Callback for whenever the app selection change.
        ///     Updates the current application.
        /// </summary>
        private void cb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            lynx.TalroDor.ADBManager.UpdateCurrentApp(cbApplis.SelectedItem as string);
        }

        /// <summary>
        ///     Button click event to refresh the list of applications
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            if(!lynx.TalroDor.ADBManager.RefreshLynxApps())
            {
                cbApplis.SelectedIndex = -1;
                System.Console.WriteLine("No app available");
            }
        }

        /// <summary>
        ///     Textbox callback event to get the filter's name and update it
        /// </summary>
        private void tbFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            string filter = tbFilter.Text;

            if(filter.Length < 4)
                return;

            lynx.TalroDor.ADBManager.UpdateFilter(filter);
        }

        /// <summary>
        ///     IAppsObserver callback to sync the selected item
        /// </summary>
        public void OnItemsUpdated(int itemIndex)
        {
            // Set the selected item's index
            cbApplis.SelectedIndex = itemIndex;
        }

        public void OnItemsUpdated(string itemName)
        {
            // Set the selected item's name
            cbApplis.SelectedItem = itemName;
        }

        void lynx.TalroDor.IAppsObserver.OnFilterUpdated(string filterName)
        {
            tbFilter.Text = filterName;
        }
    }
}

using System.Windows;

namespace TalroDor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private CastManager m_caster = new CastManager("");

        public MainWindow()
        {
            InitializeComponent();

            m_caster.onConnected += () =>
            {
                tbStatus.Text = "Connected";
                new StreamingWindow(m_caster).Show();
            };
            m_caster.onDisconnected += () =>
            {
                tbStatus.Text = "Disconnected";
            };
        }

        /// <summary>
        ///     Button click event to cast the device's screen from the IP in the text box
        /// </summary>
        private void btnCast_Click(object sender, RoutedEventArgs e)
        {
            m_caster.SetIP(tbIP.Text);
            m_caster.Connect();
        }

        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            m_caster.Stop();
        }
    }
}

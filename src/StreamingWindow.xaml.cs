/*
 * Shows the frames received by a CastManager and ends the stream when the window closes. Each byte
 * array passed to onImageUpdate is decoded as a bitmap and shown in streamImg.
 */
using System.Windows;
using System.Windows.Media.Imaging;

namespace TalroDor
{
    /// <summary>
    /// Interaction logic for StreamingWindow.xaml
    /// </summary>
    public partial class StreamingWindow : Window
    {
        private CastManager m_caster;

        public StreamingWindow(CastManager caster)
        {
            InitializeComponent();
            m_caster = caster;

            m_caster.onImageUpdate += (data) =>
            {
                // Initialize Bitmap image
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // OnLoad decodes the whole stream during EndInit, so the image no longer depends
                // on the memory stream afterwards.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new System.IO.MemoryStream(data);
                // Only the width is set, so the decoder scales the height to keep the aspect
                // ratio.
                image.DecodePixelWidth = 1600;
                image.EndInit();

                //...Update the frame...
                streamImg.Source = image;
            };
        }

        /// <summary>
        /// Stopping first sets m_stop, so when the receiver's read fails its handler skips a second
        /// Disconnect.
        /// </summary>
        private void StreamingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_caster != null)
            {
                m_caster.StopImageReceive();
                m_caster.Disconnect();
            }
        }
    }
}

/*
 * Only loads the online device sync dialog's XAML-defined content when constructed.
 */
using System.Windows.Controls;

namespace DigitalMicrophoneManager.Views
{
    public partial class SyncOnlineDeviceDialog : UserControl
    {
        public SyncOnlineDeviceDialog()
        {
            InitializeComponent();
        }
    }
}

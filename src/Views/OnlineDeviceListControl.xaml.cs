/*
 * Only loads the online device list control's XAML-defined content at construction.
 */
using System.Windows.Controls;

namespace DigitalMicrophoneManager.Views
{
    public partial class OnlineDeviceListControl : UserControl
    {
        public OnlineDeviceListControl()
        {
            InitializeComponent();
        }
    }
}

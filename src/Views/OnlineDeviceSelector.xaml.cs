/*
 * Only loads the online device selector's XAML-defined content at construction time.
 */
using System.Windows.Controls;

namespace DigitalMicrophoneManager.Views
{
    public partial class OnlineDeviceSelector : UserControl
    {
        public OnlineDeviceSelector()
        {
            InitializeComponent();
        }
    }
}

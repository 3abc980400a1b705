/*
 * Code-behind for the floating level panel; it only loads the layout defined in its XAML.
 */
using System.Windows.Controls;

namespace DigitalMicrophoneManager.Views
{
    public partial class ViewLevelFloatingPanel : UserControl
    {
        public ViewLevelFloatingPanel()
        {
            this.InitializeComponent();
        }
    }
}

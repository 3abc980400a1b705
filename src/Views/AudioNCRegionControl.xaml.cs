/*
 * Code-behind for AudioNCRegionControl; it only loads its XAML layout.
 */
using System.CodeDom.Compiler;
using System.Windows.Controls;

namespace DigitalMicrophoneManager.Views
{
    public partial class AudioNCRegionControl : UserControl
    {
        public AudioNCRegionControl()
        {
            InitializeComponent();
        }
    }
}

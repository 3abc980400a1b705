/*
 * Code-behind for the AudioAGCRegionControl panel; the constructor only loads its XAML through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace DigitalMicrophoneManager.Views
{
    /// <summary>
    /// AudioAGCRegionControl.xaml の相互作用ロジック
    /// </summary>
    public partial class AudioAGCRegionControl : UserControl
    {
        public AudioAGCRegionControl()
        {
            InitializeComponent();
        }
    }
}

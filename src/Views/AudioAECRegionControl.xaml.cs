/*
 * Code-behind for the AudioAECRegionControl panel; the constructor only loads its XAML through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace DigitalMicrophoneManager.Views
{
    /// <summary>
    /// AudioAECRegionControl.xaml の相互作用ロジック
    /// </summary>
    public partial class AudioAECRegionControl : UserControl
    {
        public AudioAECRegionControl()
        {
            InitializeComponent();
        }
    }
}

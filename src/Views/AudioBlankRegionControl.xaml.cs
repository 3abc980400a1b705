/*
 * Code-behind for the AudioBlankRegionControl panel; the constructor only loads its XAML through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace DigitalMicrophoneManager.Views
{
    /// <summary>
    /// AudioBlankRegionControl.xaml の相互作用ロジック
    /// </summary>
    public partial class AudioBlankRegionControl : UserControl
    {
        public AudioBlankRegionControl()
        {
            InitializeComponent();
        }
    }
}

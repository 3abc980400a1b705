/*
 * Code-behind for the gain-sharing region; it only loads its XAML layout and adds no logic of its
 * own.
 */
using System.CodeDom.Compiler;
using System.Windows.Controls;

namespace DigitalMicrophoneManager.Views
{
    /// <summary>
    /// AudioGainShareRegionControl.xaml の相互作用ロジック
    /// </summary>
    public partial class AudioGainShareRegionControl : UserControl
    {
        public AudioGainShareRegionControl()
        {
            InitializeComponent();
        }
    }
}

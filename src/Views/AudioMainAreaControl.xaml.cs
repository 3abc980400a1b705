/*
 * Code-behind for the main audio area; it only loads its XAML layout and adds no logic.
 */
using System.CodeDom.Compiler;
using System.Windows.Controls;

namespace DigitalMicrophoneManager.Views
{
    /// <summary>
    /// AudioMainAreaControl.xaml の相互作用ロジック
    /// </summary>
    public partial class AudioMainAreaControl : UserControl
    {
        public AudioMainAreaControl()
        {
            InitializeComponent();
        }
    }
}

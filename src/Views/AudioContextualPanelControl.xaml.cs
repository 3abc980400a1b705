/*
 * Code-behind for the contextual settings panel; it only loads its XAML layout and adds no logic
 * of its own.
 */
using System.CodeDom.Compiler;
using System.Windows.Controls;

namespace DigitalMicrophoneManager.Views
{
    /// <summary>
    /// AudioContextualPanelControl.xaml の相互作用ロジック
    /// </summary>
    public partial class AudioContextualPanelControl : UserControl
    {
        public AudioContextualPanelControl()
        {
            InitializeComponent();
        }
    }
}

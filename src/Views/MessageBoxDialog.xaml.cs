/*
 * Code-behind for the message box dialog; it only loads its XAML layout.
 */
using DigitalMicrophoneManager.ViewModels;
using System.Windows.Controls;

namespace DigitalMicrophoneManager.Views
{
    /// <summary>
    /// Interaction logic for MessageBoxDialog.xaml
    /// </summary>
    public partial class MessageBoxDialog : UserControl
    {
        public MessageBoxDialog()
        {
            InitializeComponent();
        }
    }
}

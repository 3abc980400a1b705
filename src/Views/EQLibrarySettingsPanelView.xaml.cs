/*
 * Code-behind for the EQ library settings panel; the constructor only loads its XAML markup.
 */
using DigitalMicrophoneManager.Models.State;

using MahApps.Metro.Controls;

namespace DigitalMicrophoneManager.Views;

/// <summary>
/// EQLibrarySettingsPanelView.xaml の相互作用ロジック
/// </summary>
public partial class EQLibrarySettingsPanelView : DmmDialogUserControl
{
    public EQLibrarySettingsPanelView()
    {
        InitializeComponent();
    }
}

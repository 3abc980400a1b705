/*
 * Code-behind for the EQ library settings panel. Each time ViewRefreshCounter emits, resetting
 * DataContext to the same view model forces the displayed bindings to refresh.
 */
using System;
using System.Windows.Controls;
using DigitalMicrophoneManager.ViewModels;

namespace DigitalMicrophoneManager.Views;

public partial class EQLibrarySettingsPanel
{
    public EQLibrarySettingsPanel()
    {
        InitializeComponent();
        if (DataContext is not EQLibrarySettingsPanelViewModel vm) return;
        vm.ViewRefreshCounter.Subscribe(_ =>
        {
            // Pathのみ更新
            DataContext = null;
            DataContext = vm;
        });
    }
}

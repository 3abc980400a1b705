/*
 * Code-behind for the equalizer region. It fills the combo box with High, Mid and Low and rebinds
 * its view model whenever a channel is selected.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using DigitalMicrophoneManager.ViewModels;
using LiveCharts.Wpf;
using MahApps.Metro.Controls;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.Views
{
    /// <summary>
    /// AudioEQRegionControl.xaml の相互作用ロジック
    /// </summary>
    public partial class AudioEQRegionControl : UserControl
    {
        private readonly string[] ComboBoxText = { "High", "Mid", "Low" };

        public AudioEQRegionControl()
        {
            InitializeComponent();
            // If DataContext does not already hold an AudioEQRegionControlViewModel, the combo box
            // stays empty and no subscription is made.
            if (DataContext is not AudioEQRegionControlViewModel vm) return;

            // Each item wraps one label in an object that exposes it as id.
            var Items = Enumerable.Range(0, ComboBoxText.Length)
                .Select(i => new { id = ComboBoxText[i] })
                .ToList();
            comboBox.ItemsSource = Items;

            // Index -1 means no channel is selected. Any other index resets DataContext to refresh
            // the bindings.
            vm.SelectedChIndex.Subscribe(x =>
            {
                //platformからviewmodelを再生成するのがわかりやすいので
                if (x == -1) return;
                DataContext = null;
                DataContext = vm;
            });
        }
    }
}

/*
 * Keeps the hidden PasswordBox and the plain visible TextBox in sync with the view model's
 * Password value. The view model's IsPswdVisibleOff flag decides the direction of sync: typing
 * into the password box updates the view model only while the password is hidden, and text in the
 * visible box is always copied back into the password box. Handlers are attached on Loaded and
 * removed on Unloaded.
 */
using DigitalMicrophoneManager.ViewModels;
using Reactive.Bindings.Extensions;
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace DigitalMicrophoneManager.Views
{
    /// <summary>
    /// Interaction logic for DeviceUserAccessSettingsPanel.xaml
    /// </summary>
    public partial class DeviceUserAccessSettingsPanel : UserControl, IDisposable
    {
        private CompositeDisposable Disposable { get; } = new CompositeDisposable();

        private DeviceUserAccessSettingsPanelViewModel? _vm;

        private bool _isRollback = false;

        public DeviceUserAccessSettingsPanel()
        {
            InitializeComponent();

            // The DataContext is read right after InitializeComponent, so the view model must
            // already be set by the XAML; otherwise no handlers are attached and the fields never
            // sync.
            if (this.DataContext is not DeviceUserAccessSettingsPanelViewModel vm) { return; }
            _vm = vm;

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_vm == null) { return; }

            // The box is seeded before PasswordChanged is subscribed, so this first assignment is
            // not written back to the view model.
            PasswordInput.Password = _vm.Password.Value;
            PasswordInput.PasswordChanged += UpdateVMPassword;
            VisibleText.TextChanged += UpdatePasswordInput;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.Dispose();
        }

        private void UpdateVMPassword(object s, RoutedEventArgs e)
        {
            if (_vm == null) { return; }
            if (!_vm.IsPswdVisibleOff.Value) { return; }

            _vm.Password.Value = ((PasswordBox)s).Password;
        }

        private void UpdatePasswordInput(object s, TextChangedEventArgs e)
        {
            if (_vm == null) { return; }
            if (_vm.IsPswdVisibleOff.Value)
            {
                // While the password is hidden, the copy is skipped when the texts already match,
                // which avoids raising PasswordChanged again for the same value.
                if (PasswordInput.Password != VisibleText.Text)
                {
                    PasswordInput.Password = ((TextBox)s).Text;
                }    
            }
            else
            {
                PasswordInput.Password = ((TextBox)s).Text;
            }
        }

        public void Dispose()
        {
            PasswordInput.PasswordChanged -= UpdateVMPassword;
            VisibleText.TextChanged -= UpdatePasswordInput;
            Disposable.Dispose();
        }
    }
}

/*
 * Code-behind for the login dialog. It keeps a masked PasswordBox and a plain-text box in step
 * with the view model, and lets Enter in any input trigger LoginCommand. IsPswdVisibleOff decides
 * which box is the source of the password. Wiring is skipped unless DataContext is a
 * LoginDialogViewModel, and Dispose releases the password-push subscription.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DigitalMicrophoneManager.ViewModels;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.Views;

public partial class LoginDialog : IDisposable
{
    private readonly LoginDialogViewModel _vm;
    private CompositeDisposable Disposable { get; } = new();

    public LoginDialog()
    {
        InitializeComponent();
        if (DataContext is not LoginDialogViewModel vm) return;
        _vm = vm;
        Loaded += (s, e) =>
        {
            UserIdTextInput.Focus();
        };
        
        // A password pushed by the view model fills the PasswordBox, and null is ignored; setting
        // Password raises PasswordChanged, which copies the value back to InputPasswordString when
        // masked.
        _vm.UpdatePswdBoxRequest.GetEvent<Prism.Events.PubSubEvent<string>>()
            .Subscribe(pswd =>
            {
                if (pswd is null) return;
                PasswordInput.Password = pswd;
            }).AddTo(Disposable);

        // The PasswordBox feeds the view model only while masked. While plain text is shown, the
        // text box writes into the PasswordBox instead, so the two stay equal across visibility
        // toggles.
        PasswordInput.PasswordChanged += (s, e) =>
        {
            if (_vm is null) return;
            if (!_vm.IsPswdVisibleOff.Value) return;
            _vm.InputPasswordString.Value = ((PasswordBox)s).Password;
        };
        PswdPlaneTextInput.TextChanged += (s, e) =>
        {
            if (_vm is null) return;
            if (_vm.IsPswdVisibleOff.Value) return;
            PasswordInput.Password = PswdPlaneTextInput.Text;
        };
        
        #region エンターキー押すとログインできるように
        // PreviewKeyDown catches Enter before the text box handles it. Setting Handled stops the
        // key going further once login has been run.
        UserIdTextInput.PreviewKeyDown += (s, e) =>
        {
            if (_vm is null) return;
            if (e.Key is Key.Return or Key.Enter)
            {
                e.Handled = true;
                _vm.InputUserIdString.Value = UserIdTextInput.Text; // 外部入力用のTextBoxなので枠が違って連動しないので
                _vm.LoginCommand.Execute();
            }
        };
        
        PswdPlaneTextInput.PreviewKeyDown += (s, e) =>
        {
            if (_vm is null) return;
            if (e.Key is Key.Return or Key.Enter)
            {
                e.Handled = true;
                _vm.InputPasswordString.Value = PswdPlaneTextInput.Text; // 外部入力用のTextBoxなので枠が違って連動しないので
                _vm.LoginCommand.Execute();
            }
        };
        
        // The PasswordBox value already reached the view model through PasswordChanged, so Enter
        // here only runs login.
        PasswordInput.KeyDown += (s, e) =>
        {
            if (_vm is null) return;
            if (e.Key is Key.Return or Key.Enter)
            {
                e.Handled = true;
                _vm.LoginCommand.Execute();
            }
        };
        #endregion
    }

    public void Dispose()
    {
        Disposable.Dispose();
    }
}

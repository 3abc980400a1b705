/*
 * Backs a login dialog. It receives a device name, an IP address, prefilled credentials and an
 * error message as dialog parameters. It then closes either with OK carrying the entered user ID
 * and password, or with Cancel. The error text decides whether the error area shows, and one flag
 * drives two opposite visibilities for the password show/hide toggle. The received password is
 * also published through UpdatePswdBoxRequest, the aggregator this view model owns.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using DigitalMicrophoneManager.Enums;
using Prism.Events;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;


namespace DigitalMicrophoneManager.ViewModels
{
    public class LoginDialogViewModel : DmmDialogViewModelBase
    {
        public ReactiveProperty<string> DeviceName { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<string> IpAddress { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<string> LoginErrorMsg { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<string> InputUserIdString { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<string> InputPasswordString { get; set; } = new ReactiveProperty<string>("");
        /// <summary>
        /// This initial property and the two below are replaced by derived ones in the constructor.
        /// </summary>
        public ReactiveProperty<Visibility> LoginErrorVisibility { get; set; } = new ReactiveProperty<Visibility>(Visibility.Hidden);
        public ReactiveProperty<Visibility> PswdVisibleOff { get; set; } = new ReactiveProperty<Visibility>(Visibility.Visible);
        public ReactiveProperty<Visibility> PswdVisibleOn { get; set; } = new ReactiveProperty<Visibility>(Visibility.Hidden);
        public ReactiveProperty<bool> IsPswdVisibleOff { get; set; } = new ReactiveProperty<bool>(true);
        /// <summary>
        /// Each dialog instance creates its own aggregator, so only subscribers holding this
        /// instance receive the password.
        /// </summary>
        public EventAggregator UpdatePswdBoxRequest { get; } = new EventAggregator();

        public LoginDialogViewModel()
        {
            // Null or empty text hides the error and any other text shows it, re-evaluated on
            // every message change.
            this.LoginErrorVisibility =
                this.LoginErrorMsg
                    .Select(x => string.IsNullOrEmpty(x) ? Visibility.Hidden : Visibility.Visible)
                    .ToReactiveProperty()
                    .AddTo(this.Disposable);

            // The two outputs are always opposite: true makes Off Visible and On Hidden, and false
            // does the reverse.
            PswdVisibleOn = IsPswdVisibleOff.Select(x => x ? Visibility.Hidden : Visibility.Visible).ToReactiveProperty().AddTo(Disposable);
            PswdVisibleOff = IsPswdVisibleOff.Select(x => x ? Visibility.Visible : Visibility.Hidden).ToReactiveProperty().AddTo(Disposable);

            // Labels get fixed prefixes, so a device name of X is shown as "Device Name: X".
            DialogParameterReceiver = (parameters) =>
            {
                this.DeviceName.Value = "Device Name: " + parameters.GetValue<string>("DeviceName");
                this.IpAddress.Value = "IP Address: " + parameters.GetValue<string>("IpAddress");
                this.InputPasswordString.Value = parameters.GetValue<string>("InputPassword");
                this.InputUserIdString.Value = parameters.GetValue<string>("InputUserId");
                // Setting the message also updates LoginErrorVisibility through the projection
                // built above.
                this.LoginErrorMsg.Value = parameters.GetValue<string>("ErrorMessage");

                // Published after the password is stored, with the stored value as the payload.
                this.UpdatePswdBoxRequest.GetEvent<PubSubEvent<string>>().Publish(this.InputPasswordString.Value);
            };

            // Returns the current ID and password under the same keys the receiver reads, so
            // reopening the dialog with these results can prefill them.
            LoginCommand.Subscribe(() =>
            {
                var id = this.InputUserIdString.Value;
                var password = this.InputPasswordString.Value;
                var parameters = new Prism.Services.Dialogs.DialogParameters();
                parameters.Add("InputUserId", id);
                parameters.Add("InputPassword", password);
                var dialogCloseStatus = new Prism.Services.Dialogs.DialogResult(Prism.Services.Dialogs.ButtonResult.OK, parameters);
                this.OnRequestClose(dialogCloseStatus);

            });
            // Cancel closes with no parameters.
            CancelCommand.Subscribe(() =>
            {
                this.OnRequestClose(new Prism.Services.Dialogs.DialogResult(Prism.Services.Dialogs.ButtonResult.Cancel));
            });
        }
        /// <summary>
        /// Property initializers run before the constructor body, so both commands exist when the
        /// constructor subscribes to them. They have no condition, so they are always executable.
        /// </summary>
        public ReactiveCommand LoginCommand { get; } = new ReactiveCommand();
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();
    }
}

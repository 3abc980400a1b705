/*
 * Exposes the user-access part of the dialog's editing system settings for binding. The login
 * switch, user ID and password are synchronized properties, so edits made here write straight back
 * to those settings. Layout and visibility values derive from IsLoginEnabled and the local
 * IsPswdVisibleOff toggle, and each apply command can run only while its field has no validation
 * error.
 */
using DigitalMicrophoneManager.Models.State;
using Reactive.Bindings;
using DigitalMicrophoneManager.Extensions;
using System.Reactive.Linq;
using Reactive.Bindings.Extensions;
using System.Windows;
using static System.Formats.Asn1.AsnWriter;

namespace DigitalMicrophoneManager.ViewModels
{
	public class DeviceUserAccessSettingsPanelViewModel : ViewModelBase
	{
		public DeviceUserAccessSettingsPanelViewModel(SettingsAndMaintenanceDialogStateModel dialogStateModel) : base()
		{
			var systemSettings = dialogStateModel.EditingSystemSettings.Value;

			// Row height is 40 while login is enabled and 0 otherwise, which collapses the ID and
			// password rows.
			this.AuthIdPswdGridHight = systemSettings.IsLoginEnabled.Select(x => x ? new GridLength(40) : new GridLength(0)).ToReactiveProperty().AddTo(Disposable);
			this.AuthEnabled = systemSettings.IsLoginEnabled.ToReactivePropertyAsSynchronized(p => p.Value).AddTo(Disposable);
			// Validation uses the PasswordValidation attribute on the property.
			// IgnoreInitialValidationError keeps the value loaded from the settings from being
			// reported as an error at creation.
			this.UserId = systemSettings.UserId.ToReactivePropertyAsSynchronized(p => p.Value, ReactivePropertyMode.IgnoreInitialValidationError).SetValidateAttribute(() => this.UserId).AddTo(Disposable);
			this.Password = systemSettings.Password.ToReactivePropertyAsSynchronized(p => p.Value, ReactivePropertyMode.IgnoreInitialValidationError).SetValidateAttribute(() => this.Password).AddTo(Disposable);

			// Display of error message that ID / password is not set *
			this.ValidationErrorVisibility = systemSettings.IsLoginEnabled.Select(x => x ? Visibility.Visible : Visibility.Collapsed).ToReactiveProperty().AddTo(Disposable);

			// Text box display
			this.PswdVisibleOn = this.IsPswdVisibleOff.CombineLatest(systemSettings.IsLoginEnabled, (isPswdVisibleOff, isLoginEnabled) => !isPswdVisibleOff & isLoginEnabled).Select(x => x ? Visibility.Visible : Visibility.Collapsed).ToReactiveProperty().AddTo(Disposable);
			// Property initializers run before this constructor, so IsPswdVisibleOff already holds
			// true here. PswdVisibleOn also needs login enabled, while this value follows only the
			// toggle.
			this.PswdVisibleOff = this.IsPswdVisibleOff.Select(isPswdVisibleOff => isPswdVisibleOff ? Visibility.Visible : Visibility.Collapsed).ToReactiveProperty().AddTo(Disposable);

			// Disable the apply button if there is an error in the text box
			this.UserIdApplyCommand = this.UserId.ObserveHasErrors.Inverse().ToReactiveCommand().AddTo(Disposable);
			// Whether the command can run follows the inverted HasErrors stream of Password, the
			// same way UserIdApplyCommand follows UserId.
			this.PasswordApplyCommand = this.Password.ObserveHasErrors.Inverse().ToReactiveCommand().AddTo(this.Disposable);
		}
		/// <summary> Gridの高さ自動制御 </summary>
		public ReactiveProperty<GridLength> AuthIdPswdGridHight { get; set; }
		/// <summary>
		/// Synchronized with IsLoginEnabled, so toggling it also drives the grid height and the
		/// visibility values derived from that setting.
		/// </summary>
		public ReactiveProperty<bool> AuthEnabled { get; set; }
		/// <summary> ユーザーID </summary>
		[PasswordValidation]
		public ReactiveProperty<string> UserId { get; set; } = new ReactiveProperty<string>("");
		/// <summary> パスワード </summary>
		[PasswordValidation]
		public ReactiveProperty<string> Password { get; set; } = new ReactiveProperty<string>("");
		/// <summary> パスワード文字列の表示[非表示]切り替え </summary>
		public ReactiveProperty<Visibility> PswdVisibleOff { get; set; } = new ReactiveProperty<Visibility>(Visibility.Visible);
		/// <summary> パスワード文字列の非表示[表示]切り替え </summary>
		public ReactiveProperty<Visibility> PswdVisibleOn { get; set; } = new ReactiveProperty<Visibility>(Visibility.Collapsed);
		/// <summary> パスワード文字列の表示[非表示]切り替え用 </summary>
		public ReactiveProperty<bool> IsPswdVisibleOff { get; set; } = new ReactiveProperty<bool>(true);
		/// <summary>
		/// The constructor replaces this with a value that is Visible only while login is enabled.
		/// </summary>
		public ReactiveProperty<Visibility> ValidationErrorVisibility { get; set; } = new ReactiveProperty<Visibility>(Visibility.Visible);

		/// <summary> ユーザーID 適用コマンド </summary>
		public ReactiveCommand UserIdApplyCommand { get; set; }
		/// <summary> パスワード 適用コマンド </summary>
		public ReactiveCommand PasswordApplyCommand { get; set; }
	}
}

/*
 * Backs a dialog that asks which way data should be synchronised when a device goes online. Both
 * direction flags start from the application's configured default sync direction. OK is enabled
 * only while at least one flag is true, and it closes with a "Destination" parameter; Cancel
 * closes with ButtonResult.Cancel and no parameters.
 */
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;
using Prism.Ioc;
using Prism.Services.Dialogs;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Reactive.Linq;

namespace DigitalMicrophoneManager.ViewModels;
public class ChangeToOnlineDialogViewModel : DmmDialogViewModelBase
{
    public ReactiveProperty<bool> AppToDeviceButtonChecked { get; } = new();
    public ReactiveProperty<bool> DeviceToAppButtonChecked { get; } = new();

    public ReactiveCommand OKCommand { get; } = new();
    public ReactiveCommand CancelCommand { get; } = new();

    public ChangeToOnlineDialogViewModel()
    {
        var app = IContainerProviderExtensions.Resolve<ApplicationDataModel>(ContainerLocator.Container);
        AppToDeviceButtonChecked = app.ApplicationConfig.DefaultDataSyncDirection.Select(x => x == DefaultSyncDirection.AppToDevice).ToReactiveProperty().AddTo(Disposable);
        DeviceToAppButtonChecked = app.ApplicationConfig.DefaultDataSyncDirection.Select(x => x == DefaultSyncDirection.DeviceToApp).ToReactiveProperty().AddTo(Disposable);
        OKCommand = new[] { AppToDeviceButtonChecked, DeviceToAppButtonChecked }.CombineLatestValuesAreAllFalse().Inverse().ToReactiveCommand().WithSubscribe(() =>
        {
            var result = new DialogResult(ButtonResult.OK);
            // AppToDevice wins whenever its flag is set, even if both are set; DeviceToApp is sent
            // only when the AppToDevice flag is false.
            result.Parameters.Add("Destination", AppToDeviceButtonChecked.Value ? DataSyncDirection.AppToDevice : DataSyncDirection.DeviceToApp);
            OnRequestClose(result);
        }).AddTo(Disposable);
        CancelCommand.Subscribe(() => OnRequestClose(new DialogResult(ButtonResult.Cancel))).AddTo(Disposable);
    }
}

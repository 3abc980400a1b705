/*
 * Hosts the device settings dialog: a left-hand menu of radio buttons, each of which navigates a
 * single Prism region to a settings panel when it becomes checked. The constructor first registers
 * the general panel as the region's default view, then binds the region manager to this control so
 * the region declared in XAML is created immediately. Each menu button also toggles the "include
 * in setting file" section, which is shown only for the general and network panels. All Checked
 * subscriptions are collected in one CompositeDisposable that Dispose releases.
 */
using DigitalMicrophoneManager.ViewModels;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DigitalMicrophoneManager.Views
{
    /// <summary>
    /// Interaction logic for DeviceSettingsDialog.xaml
    /// </summary>
    public partial class DeviceSettingsDialog : UserControl, IDisposable
    {
        /// <summary>
        /// Collects every menu subscription so that one Dispose call detaches all Checked handlers.
        /// </summary>
        private CompositeDisposable Disposable { get; } = new CompositeDisposable();

        public readonly string PanelRegionName = "SystemSettingsPanelRegion";

        public DeviceSettingsDialog(IRegionManager regionManager)
        {
            InitializeComponent();

            // Any region left under this name by an earlier dialog instance is removed first, so
            // the general panel is registered against a new region instead of the one that is
            // already held.
            if (regionManager.Regions.ContainsRegionWithName(PanelRegionName)) { regionManager.Regions.Remove(PanelRegionName); }
            regionManager.RegisterViewWithRegion(PanelRegionName, typeof(DeviceGeneralSettingsPanel));

            // The region manager is attached after InitializeComponent because the named region
            // only exists once the XAML has loaded; UpdateRegions creates it now instead of
            // waiting for a later layout pass.
            RegionManager.SetRegionManager(this, ContainerLocator.Container.Resolve<IRegionManager>());
            RegionManager.UpdateRegions();

            // Besides hiding the section, both grid rows are collapsed to zero height so no blank
            // gap is left; when visible they get 10 and 36 pixels.
            void IncludeInSettingFileVisibility(bool isVisible)
            {
                IncludeInSettingFileSection.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
                MarginRowDefinition.Height = new GridLength(isVisible ? 10 : 0);
                IncludeInSettingFileRowDefinition.Height = new GridLength(isVisible ? 36 : 0);
            }

            // This matches the initial state to the general panel, which is shown before any
            // button fires Checked.
            IsGeneralIncludeInSettingFileCheckBox.Visibility = Visibility.Visible;
            IsNetworkIncludeInSettingFileCheckBox.Visibility = Visibility.Collapsed;

            // Navigation happens only on Checked, so clicking a menu button that is already
            // selected does nothing.
            ToRadioButtonObservable(GeneralMenuRadioButton).Subscribe(x =>
            {
                regionManager.RequestNavigate(PanelRegionName, nameof(DeviceGeneralSettingsPanel));
                IncludeInSettingFileVisibility(true);

                IsGeneralIncludeInSettingFileCheckBox.Visibility = Visibility.Visible;
                IsNetworkIncludeInSettingFileCheckBox.Visibility = Visibility.Collapsed;
            }).AddTo(Disposable);
            ToRadioButtonObservable(NetworkMenuRadioButton).Subscribe(x =>
            {
                regionManager.RequestNavigate(PanelRegionName, nameof(DeviceNetworkSettingsPanel));
                IncludeInSettingFileVisibility(true);

                IsGeneralIncludeInSettingFileCheckBox.Visibility = Visibility.Collapsed;
                IsNetworkIncludeInSettingFileCheckBox.Visibility = Visibility.Visible;
            }).AddTo(Disposable);
            ToRadioButtonObservable(UserAccessMenuRadioButton).Subscribe(x =>
            {
                regionManager.RequestNavigate(PanelRegionName, nameof(DeviceUserAccessSettingsPanel));
                IncludeInSettingFileVisibility(false);
            }).AddTo(Disposable);
            ToRadioButtonObservable(AudioMenuRadioButton).Subscribe(x =>
            {
                regionManager.RequestNavigate(PanelRegionName, nameof(DeviceAudioSettingsPanel));
                IncludeInSettingFileVisibility(false);
            }).AddTo(Disposable);
            ToRadioButtonObservable(LedMenuRadioButton).Subscribe(x =>
            {
                regionManager.RequestNavigate(PanelRegionName, nameof(DeviceLEDSettingsPanel));
                IncludeInSettingFileVisibility(false);
            }).AddTo(Disposable);
            ToRadioButtonObservable(IrRemoteControllerMenuRadioButton).Subscribe(x =>
            {
                regionManager.RequestNavigate(PanelRegionName, nameof(DeviceIrRemoteControllerSettingsPanel));
                IncludeInSettingFileVisibility(false);
            }).AddTo(Disposable);
            // The utilities panel receives the view model's OnRequestClose callback under the key
            // "OnRequestClose" so it can close the dialog; if the DataContext is not that view
            // model, it navigates with empty parameters.
            ToRadioButtonObservable(UtilitiesMenuRadioButton).Subscribe(x =>
            {
                var navigationParameters = new NavigationParameters();
                if (DataContext is DeviceSettingsDialogViewModel viewModel)
                {
                    Action<IDialogResult> onRequestClose = viewModel.OnRequestClose;
                    navigationParameters.Add("OnRequestClose", onRequestClose);
                }
                regionManager.RequestNavigate(PanelRegionName, nameof(DeviceUtilitiesSettingsPanel), navigationParameters);
                IncludeInSettingFileVisibility(false);
            }).AddTo(Disposable);
            ToRadioButtonObservable(PresetsMenuRadioButton).Subscribe(x =>
            {
                regionManager.RequestNavigate(PanelRegionName, nameof(DevicePresetsSettingsPanel));
                IncludeInSettingFileVisibility(false);
            }).AddTo(Disposable);
            ToRadioButtonObservable(CameraGeneralRadioButton).Subscribe(x =>
            {
                regionManager.RequestNavigate(PanelRegionName, nameof(DeviceCameraGeneralSettingsPanel));
                IncludeInSettingFileVisibility(false);
            }).AddTo(Disposable);
            ToRadioButtonObservable(LoggingMenuRadioButton).Subscribe(x =>
            {
                regionManager.RequestNavigate(PanelRegionName, nameof(DeviceLoggingSettingsPanel));
                IncludeInSettingFileVisibility(false);
            }).AddTo(Disposable);
            ToRadioButtonObservable(SystemInfoMenuRadioButton).Subscribe(x =>
            {
                regionManager.RequestNavigate(PanelRegionName, nameof(DeviceSystemInfoSettingsPanel));
                IncludeInSettingFileVisibility(false);
            }).AddTo(Disposable);
        }

        public void Dispose()
        {
            Disposable.Dispose();
        }

        /// <summary>
        /// Adapts the Checked event to an observable and drops the sender; subscribing adds a
        /// handler to the button and disposing the subscription removes it.
        /// </summary>
        internal static IObservable<RoutedEventArgs> ToRadioButtonObservable(ToggleButton button)
        {
            return Observable.FromEvent<RoutedEventHandler, RoutedEventArgs>(
                h => (s, e) => h(e),
                h => button.Checked += h,
                h => button.Checked -= h);
        }
    }
}

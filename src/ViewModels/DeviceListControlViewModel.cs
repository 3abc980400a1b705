/*
 * Builds the view model for a device list view by wrapping each entry of the project model's
 * ZALNENIXDataList in a DeviceListElementViewModel, and keeps an empty-list label's visibility in
 * step with that list; the wrapped collection and its change subscription are added to Disposable.
 */
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.Network;
using Prism.Regions;
using Prism.Services.Dialogs;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Windows;


namespace DigitalMicrophoneManager.ViewModels
{
    /// <summary>
    /// KeepAlive is never assigned, so it stays false and Prism removes this view from its region
    /// when it is deactivated.
    /// </summary>
    public class DeviceListControlViewModel : ViewModelBase, IRegionMemberLifetime
    {
        #region peroperties
        /// <summary>
        /// Kept in step with ZALNENIXDataList, creating one element view model per added entry.
        /// </summary>
        public ReadOnlyReactiveCollection<DeviceListElementViewModel> DeviceList { get; }
        /// <summary>
        /// Hidden rather than Collapsed keeps the label's layout space reserved.
        /// </summary>
        public ReactiveProperty<Visibility> NoDevicesLabelVisibility { get; }


        // Inherited from IRegionMemberLifetime
        public bool KeepAlive { get; }
        #endregion
        #region constructor
        public DeviceListControlViewModel(ProjectDataModel projectModel, DeviceFindService deviceFindService, IDialogService dialogService)
        {
            // ATND一覧のView用ViewModelをObservableCollectionで作成
            DeviceList = projectModel.ZALNENIXDataList
                .ToReadOnlyReactiveCollection(
                    deviceDataModel => new DeviceListElementViewModel(projectModel, deviceDataModel, deviceFindService, dialogService)
                )
                .AddTo(Disposable);

            // ATNDが1つも登録されていない時はメッセージを表示
            NoDevicesLabelVisibility = new ReactiveProperty<Visibility>(DeviceList.Count == 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden);

            // ATNDリストが変更された時にTextBlockのVisibilityを更新する関数を登録
            DeviceList.CollectionChangedAsObservable().Subscribe(x =>
            {
                // Recomputed on every collection change, so removing the last device gives Visible
                // and adding one gives Hidden again.
                NoDevicesLabelVisibility.Value = DeviceList.Count == 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            })
                .AddTo(Disposable);
        }
        #endregion
    }
}

/*
 * Starts a device search, projects the devices it finds into list rows shown sorted by model type,
 * and derives a tri-state "select all" checkbox from the rows' selection. The checkbox command
 * pushes the checkbox's value back onto the enabled rows. Add closes the dialog with either the
 * typed IP address (after the service accepts it) or the selected rows, both under the
 * "SelectedDevices" parameter. Every subscription is added to Disposable.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reactive.Linq;
using System.Windows.Data;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.Network;
using DigitalMicrophoneManager.Resources;
using Prism.Services.Dialogs;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Net;
using System.ComponentModel;
using System.Net.Http;

namespace DigitalMicrophoneManager.ViewModels
{
    public class AddOnlineDeviceDialogViewModel : DmmDialogViewModelBase
    {
        // Live Modelコレクション
        public ReadOnlyReactiveCollection<OnlineDeviceListElementViewModel> OnlineDeviceList { get; }

        /// <summary>
        /// A null value stands for the indeterminate state, when only some rows are selected.
        /// </summary>
        public ReactiveProperty<bool?> SelectAllCheckboxState { get; }

        public ReactiveProperty<bool> SelectOnlineDeviceChecked { get; } = new ReactiveProperty<bool>(true);

        public ReactiveCommand SelectAllCheckboxCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// Static, so one value is shared by every instance of this dialog and survives between
        /// openings.
        /// </summary>
        public static ReactiveProperty<bool> SearchByIpChecked { get; } =  new ReactiveProperty<bool>(false);

        [NotNullValidation]
        public ReactiveProperty<IPAddress> InputIpAddress { get; } = new ReactiveProperty<IPAddress>(IPAddress.None);

        // 「Add」ボタン押下時実行されるコマンド
        public ReactiveCommand AddCommand { get; } = new ReactiveCommand();

        // 「Cancel」ボタン押下時実行されるコマンド
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();

        public AddOnlineDeviceDialogViewModel(DeviceFindService deviceFindService)
            : base()
        {
            // デバイスを検索する
            deviceFindService.FindAsync();

            // 表示用にLive Modelへの参照を元に射影したReadOnlyReactiveCollectionを生成する
            OnlineDeviceList = deviceFindService.NetworkDevices.ToReadOnlyReactiveCollection<IATNDDeviceNetworkService, OnlineDeviceListElementViewModel>(m => new OnlineDeviceListElementViewModel(m));

            // デフォルトで機種名でソートする
            var view = CollectionViewSource.GetDefaultView(OnlineDeviceList);
            // Sorting is applied to the default view that bindings use, not to OnlineDeviceList
            // itself, so enumerating the list in this class (as Add does) sees the unsorted order.
            view.SortDescriptions.Clear();
            view.SortDescriptions.Add(new SortDescription(nameof(OnlineDeviceListElementViewModel.ModelTypeStr), ListSortDirection.Ascending));

            // オンラインデバイスリストが更新されると 若しくは 各デバイスの選択状態が変更されるとチェックボックスの状態が変更されるストリーム
            SelectAllCheckboxState = OnlineDeviceList.ObserveElementObservableProperty(x => x.IsSelected)
                .Select(_ =>
                {
                    // Recounted on every notification: with 3 rows, 0 selected gives false, 3
                    // gives true and 1 gives null; an empty list gives false.
                    var selected = OnlineDeviceList.Count(x => x.IsSelected.Value);
                    var total = OnlineDeviceList.Count;

                    if (selected == 0)
                    {
                        return false;
                    }
                    else if (selected == total)
                    {
                        return true;
                    }
                    else
                    {
                        return default(bool?);
                    }
                })
                .ToReactiveProperty(false)
                .AddTo(Disposable);

            SelectAllCheckboxCommand
                .Subscribe(() =>
                {
                    // The checkbox's current value is copied to the rows; the indeterminate state
                    // leaves them unchanged.
                    var isChecked = SelectAllCheckboxState.Value;
                    if (isChecked is null)
                    {
                        // 値がnullのとき
                        return;
                    }

                    foreach (var device in OnlineDeviceList)
                    {
                        // Disabled rows keep their selection, so with 3 rows where one disabled
                        // row is unselected, checking all gives 2 of 3 selected and the state
                        // falls back to null.
                        if (device.IsElementEnabled.Value == true)
                            device.IsSelected.Value = isChecked.Value; // チェックボックスの表示状態に連動して変更する
                    }
                })
                .AddTo(Disposable);


            // Addボタンを押下する
            AddCommand
                .Subscribe(async () =>
                {
                    // Typed as object because the two branches pass different result types.
                    object selectedDevice;
                    // In IP mode the address is first checked by the service; on failure an error
                    // is shown and the dialog stays open.
                    if(SearchByIpChecked.Value == true)
                    {
                        var res = deviceFindService.FindNetworkDeviceByIpAddress(InputIpAddress.Value);
                        if (res == false)
                        {
                            DmmMessageDialog.Show(DmmDialogMessage.SearchByIPAddressError);
                            return;
                        }

                        // This branch passes an IPAddress, the other a List of row view models, so
                        // whoever reads the parameter must check its type.
                        selectedDevice = InputIpAddress.Value;
                    }
                    else
                    {
                        // オンラインデバイスのリストから、IsSelected = True のデバイスのリストを作成
                        selectedDevice = OnlineDeviceList
                            .Where(x => x.IsSelected.Value == true)
                            .ToList();
                    }

                    // OKの場合はコレクションを表すDialogResultを生成する
                    // コレクションをダイアログへのパラメータとして受け渡す
                    var dialogResult = new DialogResult(ButtonResult.OK);
                    dialogResult.Parameters.Add("SelectedDevices", selectedDevice);

                    OnRequestClose(dialogResult);
                })
                .AddTo(Disposable);

            // Cancelボタン押下
            CancelCommand
                .Subscribe(() =>
                {
                    // Closes without parameters.
                    OnRequestClose(new DialogResult(ButtonResult.Cancel));
                })
                .AddTo(Disposable);


        }
    }
}

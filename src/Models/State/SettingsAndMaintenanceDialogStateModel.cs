/*
 * Holds an editable copy of one device's system settings, current-preset system settings, preset
 * names and color type for the settings and maintenance dialog, and tracks whether the user has
 * changed anything. The constructor subscribes to each editable field so that any change raises
 * IsDialogDirty, and network, Dante and IP control fields also raise IsDialogNetworkDirty.
 * InitFromDeviceDataModel copies device values in while _isInitializing holds back both flags,
 * then clears them. ReturnToDeviceDataModel copies the edits back and clears the flags again. Both
 * methods copy into the existing edit objects rather than replacing them, which keeps the
 * constructor's subscriptions attached.
 */
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using Reactive.Bindings;
using System;
using System.Linq;

namespace DigitalMicrophoneManager.Models.State
{
    /// <summary>
    /// 設定・メンテナンスダイアログの状態を管理するクラス
    /// </summary>
    public class SettingsAndMaintenanceDialogStateModel
    {
        /// <summary>
        /// 初期化中は true（ダーティフラグを立てない）
        /// </summary>
        private bool _isInitializing;

        /// <summary>
        /// ダイアログの編集状態を管理するモデル
        /// </summary>
        public ReactivePropertySlim<bool> IsDialogDirty { get; } = new ReactivePropertySlim<bool>(false);

        /// <summary>
        /// ネットワーク設定の編集状態を管理するモデル
        /// </summary>
        public ReactivePropertySlim<bool> IsDialogNetworkDirty { get; } = new ReactivePropertySlim<bool>(false);

        /// <summary>
        /// システム設定の編集用モデル
        /// </summary>
        public ReactivePropertySlim<ZALNENIXSystemSettingsModel> EditingSystemSettings { get; } = new ReactivePropertySlim<ZALNENIXSystemSettingsModel>(new ZALNENIXSystemSettingsModel());

        /// <summary>
        /// プリセットシステム設定の編集用モデル
        /// </summary>
        public ReactivePropertySlim<ZALNENIXPresetSystemModel> EditingSystemPresetSettings { get; } = new ReactivePropertySlim<ZALNENIXPresetSystemModel>(new ZALNENIXPresetSystemModel());

        /// <summary>
        /// ファームウェアバージョン情報
        /// </summary>
        public ReactivePropertySlim<VersionInformation> FirmwareVersion { get; } = new ReactivePropertySlim<VersionInformation>(new VersionInformation(0, 0, 0));

        /// <summary>
        /// デバイスカラー種別の編集用モデル
        /// </summary>
        public ReactivePropertySlim<DeviceColorType> DeviceColorType { get; } = new ReactivePropertySlim<DeviceColorType>(global::DigitalMicrophoneManager.Enums.DeviceColorType.Green);

        /// <summary>
        /// システムプリセット名のリスト  16個固定
        /// </summary>
        public ReactivePropertySlim<string>[] SystemPresetNames { get; } = new ReactivePropertySlim<string>[]
        {
            new ReactivePropertySlim<string>(""),
            new ReactivePropertySlim<string>(""),
            new ReactivePropertySlim<string>(""),
            new ReactivePropertySlim<string>(""),
            new ReactivePropertySlim<string>(""),
            new ReactivePropertySlim<string>(""),
            new ReactivePropertySlim<string>(""),
            new ReactivePropertySlim<string>(""),
            new ReactivePropertySlim<string>(""),
            new ReactivePropertySlim<string>(""),
            new ReactivePropertySlim<string>(""),
            new ReactivePropertySlim<string>(""),
            new ReactivePropertySlim<string>(""),
            new ReactivePropertySlim<string>(""),
            new ReactivePropertySlim<string>(""),
            new ReactivePropertySlim<string>(""),
        };

        /// <summary>
        /// プリセット書き出しファイルパス
        /// </summary>
        public ReactiveProperty<string> PresetExportFilePath { get; } = new ReactiveProperty<string>("");

        #region 各IPアドレス等の継続配信確認ツール

        /// <summary>
        /// IPアドレスが問題なければ true
        /// </summary>
        public bool IsIpAddressPerfection
        {
            // These eight flags are plain properties with no change notification and start as
            // true. No member of this class reads or writes them, including the copy methods and
            // the dirty tracking.
            get; set;
        } = true;

        /// <summary>
        /// サブネットマスクアドレスが問題なければ true
        /// </summary>
        public bool IsSubnetMaskPerfection
        {
            get; set;
        } = true;

        /// <summary>
        /// デフォルトゲートウェイが問題なければ true
        /// </summary>
        public bool IsGatewayPerfection
        {
            get; set;
        } = true;

        /// <summary>
        /// Danteのデフォルトゲートウェイが問題なければ true
        /// </summary>
        public bool IsDanteGatewayPerfection
        {
            get; set;
        } = true;

        /// <summary>
        /// DanteのIPアドレスが問題なければ true
        /// </summary>
        public bool IsDanteIpAddressPerfection
        {
            get; set;
        } = true;

        /// <summary>
        /// Danteのサブネットマスクが問題なければ true
        /// </summary>
        public bool IsDanteSubnetMaskPerfection
        {
            get; set;
        } = true;

        /// <summary>
        /// マルチキャストアドレスが問題なければ true
        /// </summary>
        public bool IsMultiCastAddressPerfection
        {
            get; set;
        } = true;

        /// <summary>
        /// カメラ１IPアドレスが問題なければ true
        /// </summary>
        public bool IsCamera1IpPerfection
        {
            get; set;
        } = true;

        #endregion


        /// <summary>
        /// Wires change tracking once, for the lifetime of this instance.
        /// </summary>
        public SettingsAndMaintenanceDialogStateModel()
        {
            // The subscriptions below attach to these two instances. If
            // EditingSystemSettings.Value or EditingSystemPresetSettings.Value were later set to
            // another object, that object's fields would not be watched, so all edits must go into
            // these instances.
            var es = this.EditingSystemSettings.Value;
            var esp = this.EditingSystemPresetSettings.Value;

            // Every handler ignores the emitted value and only calls DirtySubscribe, so a change
            // to any watched field, whatever its type, marks the whole dialog dirty.
            es.DeviceName.Subscribe(_ => this.DirtySubscribe());
            es.DeviceId.Subscribe(_ => this.DirtySubscribe());

            es.CommandLinkPowerSettingsEnabled.Subscribe(_ => this.DirtySubscribe());
            es.CommandLinkMuteSettingsEnabled.Subscribe(_ => this.DirtySubscribe());
            es.CommandLinkPresetSettingsEnabled.Subscribe(_ => this.DirtySubscribe());

            es.DeviceLinkGroup.Subscribe(_ => this.DirtySubscribe());


            #region Dante設定(tab3:連携設定タブに配置)

            es.DanteNetworkConfiguration.Subscribe(_ => this.DirtySubscribe());
            es.DanteLatency.Subscribe(_ => this.DirtySubscribe());

            es.DanteIpAddressFetchMode.Subscribe(_ => this.DirtySubscribe());
            es.DanteIpAddress.Subscribe(_ => this.DirtySubscribe());
            es.DanteSubnetMask.Subscribe(_ => this.DirtySubscribe());
            es.DanteDefaultGateway.Subscribe(_ => this.DirtySubscribe());

            #endregion



            #region Network(ZALNENIX)設定(tabSettings1:システムタブに配置)


            es.IpAddressFetchMode.Subscribe(_ => this.DirtySubscribe());
            es.IpAddress.Subscribe(_ => this.DirtySubscribe());
            es.SubnetMask.Subscribe(_ => this.DirtySubscribe());
            es.DefaultGateway.Subscribe(_ => this.DirtySubscribe());

            #endregion

            #region IP制御設定(tabSettings1:システムタブに配置)

            es.IsAllowDiscovery.Subscribe(_ => this.DirtySubscribe());
            es.IpControlPortNumber.Subscribe(_ => this.DirtySubscribe());
            es.IsIpControlNotificationEnabled.Subscribe(_ => this.DirtySubscribe());

            es.IsIpControlAudioNotificationEnabled.Subscribe(_ => this.DirtySubscribe());
            es.IsIpControlCameraNotificationEnabled.Subscribe(_ => this.DirtySubscribe());

            es.IpControlNotificationMultiCastAddress.Subscribe(_ => this.DirtySubscribe());
            es.IpControlNotificationMultiCastPortNumber.Subscribe(_ => this.DirtySubscribe());

            #endregion

            #region システム系(tabSettings1:システムタブに配置)
            // Fields on esp belong to the current preset's system model and travel to and from
            // CurrentPresetData. Fields on es travel to and from SystemSettings. Both kinds raise
            // the same dirty flag.
            esp.AttenuationLevelDb.Subscribe(_ => this.DirtySubscribe());
            esp.AttenuationHoldTime.Subscribe(_ => this.DirtySubscribe());
            esp.GpiPortSettingPort1.Subscribe(_ => this.DirtySubscribe());
            esp.GpiPortSettingPort2.Subscribe(_ => this.DirtySubscribe());


            esp.LEDPowerSaveModeColor.Subscribe(_ => this.DirtySubscribe());
            esp.LEDMuteColor.Subscribe(_ => this.DirtySubscribe());
            esp.LEDUnmuteColor.Subscribe(_ => this.DirtySubscribe());
            esp.IsLEDDimmerEnabled.Subscribe(_ => this.DirtySubscribe());

            esp.IsRemoteControlPowerEnabled.Subscribe(_ => this.DirtySubscribe());
            esp.IsRemoteControlMuteEnabled.Subscribe(_ => this.DirtySubscribe());
            esp.IsRemoteControlPresetChangeEnabled.Subscribe(_ => this.DirtySubscribe());

            es.BootUpPresetIndex.Subscribe(_ => this.DirtySubscribe());

            es.IsPresetRecallLinkEnabled.Subscribe(_ => this.DirtySubscribe());
            es.IsLoginEnabled.Subscribe(_ => this.DirtySubscribe());
            es.UserId.Subscribe(_ => this.DirtySubscribe());
            es.Password.Subscribe(_ => this.DirtySubscribe());
            #endregion


            #region Dante入出力系(tab1:入出力処理タブに配置)

            esp.Ch6OutputSource.Subscribe(_ => this.DirtySubscribe());

            #endregion

            #region DSP(tab2:音声処理タブに配置)


            //ドキュメント上は「DSP設定」と分離しているが物理的なタブは一つに統合したため下の6項目が表すWebUIの各要素は
            //利用者が若干勘違いしやすい配置になっている。設定実態を示すプロパティは両者で区別する

            es.DSPModeSetting.Subscribe(_ => this.DirtySubscribe());

            esp.IsAutoAttenuationEnabled.Subscribe(_ => this.DirtySubscribe());
            esp.BeamSensitivity.Subscribe(_ => this.DirtySubscribe());

            es.VLOutputSetting.Subscribe(_ => this.DirtySubscribe());

            esp.RoomType.Subscribe(_ => this.DirtySubscribe());
            #endregion

            #region カメラ制御(tab3:連携設定タブに配置)


            es.Camera1Enable.Subscribe(_ => this.DirtySubscribe());
            es.Camera1Protocol.Subscribe(_ => this.DirtySubscribe());
            es.Camera1IpAddress.Subscribe(_ => this.DirtySubscribe());
            es.Camera1PortNumber.Subscribe(_ => this.DirtySubscribe());

            es.Camera2Enable.Subscribe(_ => this.DirtySubscribe());
            es.Camera2Protocol.Subscribe(_ => this.DirtySubscribe());
            es.Camera2IpAddress.Subscribe(_ => this.DirtySubscribe());
            es.Camera2PortNumber.Subscribe(_ => this.DirtySubscribe());

            esp.TimeToRecallCameraPreset.Subscribe(_ => this.DirtySubscribe());
            esp.IsSilenceSettingEnable.Subscribe(_ => this.DirtySubscribe());
            esp.DefaultCameraPosition.Subscribe(_ => this.DirtySubscribe());
            esp.TimeToGoBackHome.Subscribe(_ => this.DirtySubscribe());
            #endregion

            #region ログ出力(tabSettings1:システムタブに配置)


            es.IsLoggingEnabled.Subscribe(_ => this.DirtySubscribe());
            es.LogDestination.Subscribe(_ => this.DirtySubscribe());
            // DeviceColorType lives on this model rather than in either edit object and is copied
            // separately through DeviceSetupData. As a ReactivePropertySlim in its default mode,
            // it sends its current value on subscribe. Because _isInitializing is still false
            // here, this line already sets IsDialogDirty during construction.
            DeviceColorType.Subscribe(_ => this.DirtySubscribe());
            #endregion

            #region プリセット名
            // All 16 preset name slots are watched, and the same replay on subscribe applies to
            // each of them.
            foreach (var item in this.SystemPresetNames)
            {
                item.Subscribe(_ => this.DirtySubscribe());
            }
            #endregion


            // These network, Dante and IP control fields are subscribed a second time. One change
            // to any of them therefore calls both DirtySubscribe and NetworkSubscribe and sets
            // both flags, while fields outside this group only set IsDialogDirty.
            es.DanteNetworkConfiguration.Subscribe(_ => this.NetworkSubscribe());
            es.DanteLatency.Subscribe(_ => this.NetworkSubscribe());

            es.DanteIpAddressFetchMode.Subscribe(_ => this.NetworkSubscribe());
            es.DanteIpAddress.Subscribe(_ => this.NetworkSubscribe());
            es.DanteSubnetMask.Subscribe(_ => this.NetworkSubscribe());
            es.DanteDefaultGateway.Subscribe(_ => this.NetworkSubscribe());

            es.IpAddressFetchMode.Subscribe(_ => this.NetworkSubscribe());
            es.IpAddress.Subscribe(_ => this.NetworkSubscribe());
            es.SubnetMask.Subscribe(_ => this.NetworkSubscribe());
            es.DefaultGateway.Subscribe(_ => this.NetworkSubscribe());

            es.IsAllowDiscovery.Subscribe(_ => this.NetworkSubscribe());
            es.IpControlPortNumber.Subscribe(_ => this.NetworkSubscribe());
            es.IsIpControlNotificationEnabled.Subscribe(_ => this.NetworkSubscribe());

            es.IsIpControlAudioNotificationEnabled.Subscribe(_ => this.NetworkSubscribe());
            es.IsIpControlCameraNotificationEnabled.Subscribe(_ => this.NetworkSubscribe());

            es.IpControlNotificationMultiCastAddress.Subscribe(_ => this.NetworkSubscribe());
            es.IpControlNotificationMultiCastPortNumber.Subscribe(_ => this.NetworkSubscribe());


        }


        /// <summary>
        /// デバイスモデルからメンテダイアログモデルに初期値をセットする
        /// </summary>
        public void InitFromDeviceDataModel(ProjectDataModel projectDataModel, ZALNENIXDeviceDataModel deviceDataModel)
        {
            // The flag must be set before the copies, because each CopyTo and each name assignment
            // below fires the subscriptions. Without it, loading device values would look like
            // user edits.
            this._isInitializing = true;

            deviceDataModel.SystemSettings.Value.CopyTo(this.EditingSystemSettings.Value);

            // Preset-level values come only from the device's current preset, not from the entries
            // in SystemPresetDataList, which supply just their names below.
            deviceDataModel.CurrentPresetData.Value.PresetSystemModel.Value.CopyTo(this.EditingSystemPresetSettings.Value);


            // Pairs each preset with its index. SystemPresetDataList must hold at most 16 entries,
            // the length of SystemPresetNames, or the indexer throws. With fewer entries, the
            // remaining name slots keep whatever they held before.
            foreach ((var x, var i) in deviceDataModel.SystemPresetDataList.Select((x, i) => (x, i)))
            {
                this.SystemPresetNames[i].Value = x.PresetName.Value;
            }

            // ネットワークサービスからファームウェアバージョンを取得してセットする
            this.FirmwareVersion.Value = deviceDataModel.NetworkService.Value?.FirmwareVersion.Value ?? new VersionInformation(0, 0, 0);

            //カラー種別
            this.DeviceColorType.Value = deviceDataModel.DeviceSetupData.Value.DeviceColorType.Value;

            // Cleared before the resets below so that later user edits raise the flags again.
            this._isInitializing = false;

            // These explicit resets clear any flag raised earlier, for example by the replay on
            // subscribe during construction or by edits left from an earlier use of this instance.
            this.IsDialogDirty.Value = false;
            this.IsDialogNetworkDirty.Value = false;
        }

        /// <summary>
        /// 設定・メンテナンスダイアログモデルからデバイスモデルに値を戻す
        /// </summary>
        public void ReturnToDeviceDataModel(ZALNENIXDeviceDataModel deviceDataModel, bool networkSettingError)
        {
            // The two IP fetch modes are read before the bulk copy below overwrites the device's
            // values, so that one or the other source can be written back afterwards.
            var tmp7 = this.EditingSystemSettings.Value.IpAddressFetchMode.Value;
            var tmp8 = this.EditingSystemSettings.Value.DanteIpAddressFetchMode.Value;


            // Example: the user left IpAddressFetchMode at A while the device holds B. With
            // networkSettingError true, tmp7 becomes B, the copy below writes A, and the later
            // assignment puts B back. With it false, tmp7 stays A and the later assignment writes
            // A again.
            if (networkSettingError)
            {
                //IPアドレス取得エラーがある場合、ダイアログを開かせる目的でダーティフラグを立てているので、元に戻す
                tmp7 = deviceDataModel.SystemSettings.Value.IpAddressFetchMode.Value;
                // Read before the copy, while the device still holds its own value; after the copy
                // this would return the edited one.
                tmp8 = deviceDataModel.SystemSettings.Value.DanteIpAddressFetchMode.Value;
            }


            // Copies every edited system and current-preset value into the device's existing
            // objects. The dialog's subscriptions are not fired, because the targets are the
            // device's objects rather than the watched edit objects.
            this.EditingSystemSettings.Value.CopyTo(deviceDataModel.SystemSettings.Value);
            this.EditingSystemPresetSettings.Value.CopyTo(deviceDataModel.CurrentPresetData.Value.PresetSystemModel.Value);


            // Writes names back with the same index pairing, so the same limit of 16 entries
            // applies.
            foreach ((var x, var i) in deviceDataModel.SystemPresetDataList.Select((x, i) => (x, i)))
            {
                x.PresetName.Value = this.SystemPresetNames[i].Value;
            }

            // The color type goes back to DeviceSetupData, not to SystemSettings, mirroring where
            // InitFromDeviceDataModel read it.
            deviceDataModel.DeviceSetupData.Value.DeviceColorType.Value = this.DeviceColorType.Value;

            // Must come after the CopyTo calls above, because those write the edited fetch modes
            // first and these assignments override them.
            deviceDataModel.SystemSettings.Value.IpAddressFetchMode.Value = tmp7;
            deviceDataModel.SystemSettings.Value.DanteIpAddressFetchMode.Value = tmp8;

            // Both flags are cleared directly. _isInitializing is not needed here because nothing
            // in this method writes into the watched edit objects.
            this.IsDialogDirty.Value = false;
            this.IsDialogNetworkDirty.Value = false;
        }


        /// <summary>
        /// ダーティフラグを立てる
        /// </summary>
        private void DirtySubscribe()
        {
            // Guard shared with NetworkSubscribe: while InitFromDeviceDataModel runs, field
            // changes leave the flags alone. Setting true when the flag is already true changes
            // nothing, so repeated edits are harmless.
            if (!this._isInitializing)
            {
                this.IsDialogDirty.Value = true;
            }
        }

        /// <summary>
        /// Raises only the network flag and, like DirtySubscribe, never clears it. Only the two
        /// copy methods set it back to false.
        /// </summary>
        private void NetworkSubscribe()
        {
            if (!this._isInitializing)
            {
                this.IsDialogNetworkDirty.Value = true;
            }
        }
    }
}

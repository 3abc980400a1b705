/*
 * Keeps the app-side copy of one microphone device in step with the unit: current and stored
 * presets, room setup, system settings, error codes and connection state. ConnectDevice attaches a
 * network service, registers notice handlers that copy device changes into the model with the
 * WebSocket senders paused so nothing echoes back, then syncs in one direction over HTTP. Edits go
 * out as set commands gated by ConnectionState, and a network error or timeout marks the device
 * Missing and drops the service. Preset saves wait for a flash-write notice or a fixed delay
 * chosen by firmware version, and JSON files round-trip device and preset data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.Models.ZALNENIX;
using DigitalMicrophoneManager.Models.ZALNENIX.Audio;
using DigitalMicrophoneManager.Models.Authentication;
using DigitalMicrophoneManager.Models.Extensions;
using DigitalMicrophoneManager.Models.Interfaces;
using DigitalMicrophoneManager.Models.Network;
using DigitalMicrophoneManager.Models.Network.CommandDataModel;
using DigitalMicrophoneManager.Models.Network.HttpCommandDataModel;
using DigitalMicrophoneManager.Models.SettingParameters;
using DigitalMicrophoneManager.Models.Undo;
using DigitalMicrophoneManager.Resources;
using DigitalMicrophoneManager.Thread;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NotifyCollectionChangedAction = System.Collections.Specialized.NotifyCollectionChangedAction;
using Prism.Ioc;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using PhysicalAddress = System.Net.NetworkInformation.PhysicalAddress;

namespace DigitalMicrophoneManager.Models
{
    public partial class ZALNENIXDeviceDataModel : DmmModel, IATNDDeviceFunctions, IPresetDirtyFlag
    {
        /// <summary>
        /// Holds the same number as the initial value of Version below.
        /// </summary>
        private const int LatestDataArcVersion = 5;

        /// <summary>
        /// Radius in millimetres used as the slant length of the pickup cone in
        /// CalcSoundCollectionAreaMm; once the height below the device exceeds it, the second
        /// branch there returns 0.
        /// </summary>
        public const double SoundCollectionRadiusMillimeter = 5000.0;
        /// <summary>
        /// Limits for the device centre in millimetres. The negative side allows only 5000 mm,
        /// while the positive side allows up to 100000 mm.
        /// </summary>
        public const double DeviceCenterXMin = -5000.0;
        public const double DeviceCenterYMin = -5000.0;
        /// <summary>
        /// Feet versions of the millimetre limits, converted at 304.8 mm per foot and rounded to
        /// one decimal: -5000 / 304.8 = -16.40 and 100000 / 304.8 = 328.08.
        /// </summary>
        public const double DeviceCenterXFeetMin = -16.4;
        public const double DeviceCenterYFeetMin = -16.4;
        public const double DeviceCenterXMax = 100000.0;
        public const double DeviceCenterYMax = 100000.0;
        public const double DeviceCenterXFeetMax = 328.1;
        public const double DeviceCenterYFeetMax = 328.1;
        /// <summary>
        /// Installation height range in millimetres. The feet limits that follow are 1000 / 304.8 =
        /// 3.28, rounded to 3.3, and 7600 / 304.8 = 24.93, rounded to 24.9.
        /// </summary>
        public const double DeviceInstallationHeightMin = 1000.0;
        public const double DeviceInstallationHeightMax = 7600.0;
        public const double DeviceInstallationHeightFeetMin = 3.3;
        public const double DeviceInstallationHeightFeetMax = 24.9;
        /// <summary>
        /// Cap for ErrorStateList. AddToErrorStateList drops the oldest code before appending when
        /// the list is full, so the count never grows past 60.
        /// </summary>
        public const int ErrorStateListMax = 60;
        /// <summary>
        /// Firmware below this version gets a fixed wait after a flash write. At or above it, the
        /// app waits for the completion notice instead (see AwaitFlashWriteNotifyBasedOnFirmware).
        /// </summary>
        public const string Timer_Compati_Version = "1.2.0";

        /// <summary>
        /// Serialized tag that ImportFromFile checks with HasIdentifier, so a JSON file without it
        /// is rejected before anything changes.
        /// </summary>
        [JsonProperty]
        public string Identifier { get; } = "ZALNENIXDevice";

        /// <summary>
        /// Data format version. ImportFromHttp overwrites it from the device and ExportToHttp
        /// writes it back; it is kept out of the project JSON.
        /// </summary>
        [JsonIgnore]
        public ReactivePropertySlim<int> Version { get; } = new ReactivePropertySlim<int>(5);

        /// <summary>
        /// Resolved from the Prism container in the constructor. ConnectMissingDevice and
        /// ConnectDeviceAfterLoadProject treat a null value as nothing to reconnect and return
        /// early.
        /// </summary>
        [JsonIgnore]
        private readonly DeviceFindService _deviceFindService;

        /// <summary>
        /// Also resolved from the container. ConnectDeviceAfterLoadProject reads its auto-reconnect
        /// switch and sync direction from it and returns early when it is null.
        /// </summary>
        [JsonIgnore]
        private readonly ApplicationDataModel _applicationDataModel;

        [JsonIgnore]
        private IDmmDispatcher _dispatcher;

        /// <summary>
        /// Pending flash-write timeout subscription. Non-null means a save is waiting; the
        /// completion notice handler and the timer callback each dispose and clear it, and
        /// CreateTimerForFlashWrite polls it to learn that the wait has ended.
        /// </summary>
        [JsonIgnore]
        private IDisposable _timer_flashwrite;

        [JsonConverter(typeof(Serialize.ReactivePropertyConverter<string>))]
        public ReactivePropertySlim<string> ModelName { get; } = new ReactivePropertySlim<string>("");

        /// <summary>
        /// Whole-device mute. After RegisterWebSocketSender, each change is pushed to the device
        /// through SendMuteSetting; the mute notice handler writes it with that sender paused.
        /// </summary>
        [JsonConverter(typeof(Serialize.ReactivePropertyConverter<bool>))]
        public ReactivePropertySlim<bool> IsDeviceMute { get; } = new ReactivePropertySlim<bool>();

        /// <summary>
        /// Starts as the 1061 model type; any change marks the model dirty through the
        /// constructor's subscription.
        /// </summary>
        [JsonIgnore]
        public ReactivePropertySlim<DeviceModelType> ModelType { get; } =
            new ReactivePropertySlim<DeviceModelType>(DeviceModelType.ZALNENIX1061DAN);

        [JsonIgnore]
        public ReactivePropertySlim<int> CurrentIndex { get; } = new ReactivePropertySlim<int>();

        [JsonIgnore]
        public ReactivePropertySlim<int> CurrentDeviceTypeIndex { get; } = new ReactivePropertySlim<int>();

        /// <summary>
        /// Drives most gating: SendSetCommandWhileOnline sends only in ConnectedOnline (mute also
        /// in ConnectedOffline). Every change publishes DmmDeviceStateChangedEvent through the
        /// constructor's subscription.
        /// </summary>
        [JsonIgnore]
        public ReactivePropertySlim<DeviceConnectionState> ConnectionState { get; } =
            new ReactivePropertySlim<DeviceConnectionState>(DeviceConnectionState.Disconnected);

        /// <summary>
        /// Single-slot lock so that only one DiscardNetworkService runs at a time; a second caller
        /// waits, then finds NetworkService already null and reports false.
        /// </summary>
        [JsonIgnore]
        private readonly SemaphoreSlim _discardNetworkSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Null whenever no device link exists, and every network method checks it first.
        /// ConnectDevice sets it; DiscardNetworkService and SendSetCommand, after a network error,
        /// clear it.
        /// </summary>
        [JsonIgnore]
        public virtual ReactivePropertySlim<IATNDDeviceNetworkService> NetworkService { get; } =
            new ReactivePropertySlim<IATNDDeviceNetworkService>();

        /// <summary>
        /// Talker markers, refreshed by the talker position notice handler in
        /// RegisterNotifyActions.
        /// </summary>
        [JsonIgnore]
        public ReactivePropertySlim<ZALNENIXPositionMarkersModel> PositionMarkers { get; } =
            new ReactivePropertySlim<ZALNENIXPositionMarkersModel>(new ZALNENIXPositionMarkersModel());

        /// <summary>
        /// Path chosen through BrowsePresetPath; it stays empty until the user picks a file.
        /// </summary>
        [JsonIgnore]
        public ReactivePropertySlim<string> SystemPresetPath { get; } = new ReactivePropertySlim<string>("");

        /// <summary>
        /// A new value per instance and excluded from JSON, so a reloaded project gets fresh
        /// identifiers.
        /// </summary>
        [JsonIgnore] public Guid DeviceGuid = Guid.NewGuid();

        #region ErrorControl
        /// <summary>
        /// Set from the indicator notice handler and from UpdateIndicatorState after connect.
        /// </summary>
        [JsonIgnore] public ReactivePropertySlim<bool> LanrorioStatus { get; set; } = new ReactivePropertySlim<bool>();

        [JsonIgnore] public ReactiveCollection<int?> LanrorioErrorList { get; set; } = new ReactiveCollection<int?>();

        /// <summary>
        /// Derived value: the constructor's ErrorStateList subscription sets it to true whenever
        /// the list is non-empty.
        /// </summary>
        [JsonIgnore] public ReactivePropertySlim<bool> ErrorState { get; set; } = new ReactivePropertySlim<bool>();

        [JsonIgnore] public ReactiveCollection<int> ErrorStateList { get; set; } = new ReactiveCollection<int>();

        /// <summary>
        /// First entry of ErrorStateList, or null when the list is empty; kept current by the same
        /// subscription.
        /// </summary>
        [JsonIgnore] public ReactiveProperty<int?> CurrentError { get; set; } = new ReactiveProperty<int?>();

        #endregion

        /// <summary>
        /// Holds the IsDeviceMute-to-device subscription. RegisterWebSocketSender replaces it;
        /// UnregisterWebSocketSender and Dispose dispose it.
        /// </summary>
        [JsonIgnore]
        private CompositeDisposable _webSocketNotifyDisposable = new CompositeDisposable();

        // Beamの高さの上限値
        [JsonIgnore]
        public ReactiveProperty<Length> BeamLevelUpperBound { get; }

        #region Presets

        /// <summary>
        /// The working preset that the editor shows and edits. RecallPreset and SavePreset copy
        /// between it and SystemPresetDataList by a JSON round trip.
        /// </summary>
        [JsonConverter(typeof(Serialize.ReactivePropertyConverter<ZALNENIXPresetDataModel>))]
        public ReactivePropertySlim<ZALNENIXPresetDataModel> CurrentPresetData { get; }

        /// <summary>
        /// Stored preset banks. List indices start at 0 while device bank numbers start at 1, so
        /// index 0 is bank 1.
        /// </summary>
        [JsonConverter(typeof(Serialize.ReactiveCollectionConverter<ZALNENIXPresetDataModel>))]
        public ReactiveCollection<ZALNENIXPresetDataModel> SystemPresetDataList { get; }

        #endregion

        /// <summary>
        /// Position, installation height, horizontal angle and colour of the device in the room.
        /// </summary>
        [JsonConverter(typeof(Serialize.ReactivePropertyConverter<ZALNENIX.ZALNENIXDeviceSetupDataModel>))]
        public ReactivePropertySlim<ZALNENIX.ZALNENIXDeviceSetupDataModel> DeviceSetupData { get; }

        /// <summary>
        /// Device-wide settings that sit outside presets: names, network, camera, logging, login
        /// and MAC. The MAC stored here is what the reconnect paths search for.
        /// </summary>
        [JsonConverter(typeof(Serialize.ReactivePropertyConverter<ZALNENIXSystemSettingsModel>))]
        public ReactivePropertySlim<ZALNENIXSystemSettingsModel> SystemSettings { get; }

        /// <summary>
        /// Cleared after a recall or a save. The constructor's UpdateDirtyFlag calls raise it on
        /// model name or type changes.
        /// </summary>
        [JsonIgnore] public ReactivePropertySlim<bool> IsPresetDirty { get; } = new ReactivePropertySlim<bool>();

        /// <summary>
        /// Parsed form of Timer_Compati_Version, used by AwaitFlashWriteNotifyBasedOnFirmware.
        /// </summary>
        [JsonIgnore]
        private Version TIMER_COMPATI_VERSION = new Version(Timer_Compati_Version);
        /// <summary>
        /// Builds a model with default children: container services, a current preset named None,
        /// setup data, system settings and sixteen stored presets, each with Parent set to this.
        /// JSON population can later refill these same properties, which is why SetupChildren
        /// exists to restore the links. Subscriptions added here are attached to Disposable and so
        /// end with Dispose.
        /// </summary>
        public ZALNENIXDeviceDataModel()

        {
            _deviceFindService = ContainerLocator.Container.Resolve<DeviceFindService>();
            _applicationDataModel = ContainerLocator.Container.Resolve<ApplicationDataModel>();
            // The current preset is flagged IsCurrentData true while the stored banks below are
            // flagged false; SetupChildren re-applies both flags after any population.
            CurrentPresetData = new ReactivePropertySlim<ZALNENIXPresetDataModel>(
                new ZALNENIXPresetDataModel(this, "None") { Parent = this, IsCurrentData = true }
            );
            DeviceSetupData = new ReactivePropertySlim<ZALNENIX.ZALNENIXDeviceSetupDataModel>(
                new ZALNENIX.ZALNENIXDeviceSetupDataModel() { Parent = this }
            );
            // Read once and may be null, so the bound subscription below calls it with ?. and does
            // nothing when no editor state exists.
            var state = EditorStateModel.Instance;

            SystemSettings =
                new ReactivePropertySlim<ZALNENIXSystemSettingsModel>(new ZALNENIXSystemSettingsModel() { Parent = this });

            #region BeamLevelUpperBound

            // Starts without a value; UpdateInstallationHeight later sets it to the installation
            // height minus 100 mm.
            BeamLevelUpperBound = new ReactiveProperty<Length>();
            // Each new upper bound asks the editor state to recompute its view-level maximum for
            // this device.
            BeamLevelUpperBound.Subscribe(_ => { state?.UpdateViewLevelMax(this); }).AddTo(Disposable);

            // Registered at construction so that IsDeviceMute changes are forwarded from the
            // start. The notice handlers and ImportFromHttp later pause and resume it in
            // Unregister/Register pairs.
            RegisterWebSocketSender();

            #endregion

            SystemPresetDataList = new ReactiveCollection<ZALNENIXPresetDataModel>();
            // Creates banks named Preset 1 to Preset 16; list index i corresponds to device bank i
            // + 1.
            Enumerable.Range(1, 16).ForEach(i =>
            {
                SystemPresetDataList.Add(
                    new ZALNENIXPresetDataModel(this, $"Preset {i}") { Parent = this, IsCurrentData = false }
                );
            });

            // ReactivePropertySlim replays its current value on subscribe, so these also call
            // UpdateDirtyFlag(true) once during construction, then again on every change of name
            // or type.
            ModelName.Subscribe(_ => { UpdateDirtyFlag(true); }).AddTo(Disposable);
            ModelType.Subscribe(_ => { UpdateDirtyFlag(true); }).AddTo(Disposable);
            // Every state change publishes the device-state event, whatever its source: UI calls,
            // notice handlers or a failed send.
            ConnectionState.Subscribe(_ => { DmmDeviceStateChangedEvent.Publish(); }).AddTo(Disposable);
            // Recomputes both derived error values on each add, remove or clear. ErrorState is
            // true for a non-empty list. CurrentError is the first entry, and AddToErrorStateList
            // never stores 0, so the default check here maps only the empty list to null.
            ErrorStateList.CollectionChangedAsObservable().Subscribe(_ =>
            {
                ErrorState.Value = ErrorStateList.Count > 0;
                var error = ErrorStateList.FirstOrDefault();
                CurrentError.Value = (error != default) ? error : null;
            }).AddTo(Disposable);
        }


        /// <summary>
        /// Re-links every child to this model after JSON population or a preset copy, which can
        /// leave stale Parent links and wrong IsCurrentData flags. The current preset goes first,
        /// then each stored bank, then setup data and system settings. Each child's own
        /// SetupChildren continues the walk downward.
        /// </summary>
        public override void SetupChildren()
        {
            CurrentPresetData.Value.Parent = this;
            CurrentPresetData.Value.IsCurrentData = true;
            CurrentPresetData.Value.SetupChildren();
            foreach (var data in SystemPresetDataList)
            {
                data.Parent = this;
                data.IsCurrentData = false;
                data.SetupChildren();
            }

            DeviceSetupData.Value.Parent = this;
            DeviceSetupData.Value.SetupChildren();
            SystemSettings.Value.Parent = this;
            SystemSettings.Value.SetupChildren();
        }

        /// <summary>
        /// Returns the radius, in millimetres, of the pickup area on the plane at viewLevel, for a
        /// device at installationHeight and a cone angle in degrees. The cone edge is a line of
        /// length SoundCollectionRadiusMillimeter from the device, with the angle measured against
        /// the horizontal plane.
        /// </summary>
        public double CalcSoundCollectionAreaMm(double viewLevel, double installationHeight, double angle)
        {
            // Vertical distance from the device down to the view level. For example,
            // installationHeight 3000 and viewLevel 1000 give 2000.
            double height = installationHeight - viewLevel;
            double radius = SoundCollectionRadiusMillimeter;
            double angleInRadians = angle * Math.PI / 180;
            // With a shallow angle the radius limit binds: angle 20 gives sin ≈ 0.342, and 0.342 ×
            // 5000 ≈ 1710 ≤ 2000. The else branch then returns sqrt(1 − (2000/5000)²) × 5000 =
            // sqrt(0.84) × 5000 ≈ 4583 mm, and Max(0, …) turns any height beyond 5000 into a zero
            // area.
            double sinVal = Math.Sin(angleInRadians);
            // The cone edge reaches the plane before the radius limit, so the angle bounds the
            // area. With height 2000 and angle 30: sin 30 = 0.5 and 0.5 × 5000 = 2500 > 2000, so
            // slant = 2000 / 0.5 = 4000 and the result is cos 30 × 4000 ≈ 3464 mm.
            if (height < sinVal * radius)
            {
                double checkHeight = height / sinVal;
                return Math.Cos(angleInRadians) * checkHeight;
            }
            else
                return Math.Sqrt(Math.Max(0, 1 - (Math.Pow(height / radius, 2)))) * radius;
        }

        /// <summary>
        /// Makes stored bank index (0-based) the current preset. The editor calls it with fromUi
        /// true, and an online device is then told to recall bank index + 1. The preset notice
        /// calls it with fromUi false, because the device already switched and may send a new bank
        /// name. Afterwards the views refresh, the editor returns to neutral, the dirty flag clears
        /// and undo history restarts.
        /// </summary>
        public async Task RecallPreset(int index, bool fromUi, string presetName = null)
        {
            // Only recalls started in the UI are sent to the device; a recall that came from a
            // device notice must not send the command back.
            if (ConnectionState.Value == DeviceConnectionState.ConnectedOnline && fromUi)
            {
                var recallPresetParams = new SetRecallPresetCommandParams { BankNumber = index + 1 };
                await SendSetCommandWhileOnline(recallPresetParams, 0);
            }
            
            // A device-side recall carries the bank's name. It overwrites the stored name only
            // when the two differ, so an unchanged name raises no property change.
            if (ConnectionState.Value == DeviceConnectionState.ConnectedOnline && !fromUi && presetName != null && presetName != SystemPresetDataList[index].PresetName.Value)
                SystemPresetDataList[index].PresetName.Value = presetName;

            var settings = Serialize.CustomConvertSetting.Setting;

            // Copies the bank into the existing current preset by serializing it and populating
            // the target with the same custom settings, so the CurrentPresetData value keeps its
            // object and existing bindings to it stay attached.
            JsonConvert.PopulateObject(JsonConvert.SerializeObject(SystemPresetDataList[index], settings),
                CurrentPresetData.Value, settings);

            // Called straight after the copy and before SetupChildren, so it works on the freshly
            // populated values.
            CurrentPresetData.Value.UpdateRefCameraGroupPresetList();

            // The populate step can leave Parent and IsCurrentData of the copied children unset or
            // wrong; SetupChildren restores them for the whole model.
            SetupChildren();

            EditorStateModel.Instance?.IncreaseViewRefreshCounter();
            DmmAudioChColorRefreshEvent.Publish(this);
            EditorStateModel.Instance?.UpdateDeviceSelection(this, null);
            AudioEditorStateModel.Instance?.ChangeEditModeToNeutral();
            // The recalled preset becomes the new clean baseline: dirty flag off, undo history
            // cleared and a first snapshot taken of this state.
            IsPresetDirty.Value = false;
            UndoManager.Instance?.Clear();
            UndoManager.Instance?.TakeSnapshot();
        }

        /// <summary>
        /// Stores the current preset into bank index by a JSON round trip, the reverse of
        /// RecallPreset, and optionally renames both copies. When online, it also asks the device
        /// to save bank index + 1 and then waits for the flash write.
        /// </summary>
        public async Task SavePreset(int index, string presetName)
        {
            var settings = Serialize.CustomConvertSetting.Setting;
            JsonConvert.PopulateObject(JsonConvert.SerializeObject(CurrentPresetData.Value, settings),
                SystemPresetDataList[index], settings);
                
            // The rename comes after the copy, so both the current preset and the bank end up with
            // the new name; a null name keeps whatever the copy produced.
            if (presetName != null)
            {
                CurrentPresetData.Value.PresetName.Value = presetName;
                SystemPresetDataList[index].PresetName.Value = presetName;
            }

            if (ConnectionState.Value == DeviceConnectionState.ConnectedOnline)
            {
                // The save command and the flash-write wait run as the dialog's continuation. When
                // presetName is null, the device receives an empty name string.
                DmmMessageDialog.ShowWithContinuation(DmmDialogMessage.PresetSavingMessage, async () =>
                {
                    var savePresetParams = new SetSavePresetCommandParams { BankNumber = index + 1, PresetName = presetName ?? ""};
                    await SendSetCommandWhileOnline(savePresetParams, 0);
                    await AwaitFlashWriteNotifyBasedOnFirmware();
                });
            }
            EditorStateModel.Instance?.IncreaseViewRefreshCounter();
            // The preset counts as clean once copied; the device-side save result does not affect
            // this flag.
            IsPresetDirty.Value = false;
        }

        /// <summary>
        /// Lets the user pick a preset JSON file. Cancelling yields null from the dialog and leaves
        /// SystemPresetPath unchanged.
        /// </summary>
        public void BrowsePresetPath()
        {
            string path = DmmFile.ShowOpenFileDialog(string.Join('|', "System Preset Files(*.json)", "*.json"));
            if (path == null)
            {
                return;
            }

            SystemPresetPath.Value = path;
        }

        /// <summary>
        /// Loads a preset JSON file into bank bankIndex and returns jsonPath on success. An empty
        /// file, a model that fails to parse, or any exception, such as a missing file or a bad
        /// index, shows InvalidDataError and returns null. The bank changes only once FromJson has
        /// produced a model.
        /// </summary>
        public string ImportFromFilePreset(int bankIndex, string jsonPath)
        {
            try
            {
                string json = File.ReadAllText(jsonPath);
                if (string.IsNullOrEmpty(json))
                {
                    DmmMessageDialog.Show(DmmDialogMessage.InvalidDataError);
                    return null;
                }

                // Only the model from the returned pair is used; the second element is discarded.
                var (retModel, _) = HttpZALNENIXPresetDataModel.FromJson(json);

                if (retModel == null)
                {
                    DmmMessageDialog.Show(DmmDialogMessage.InvalidDataError);
                    return null;
                }

                // Maps the HTTP-shaped preset into the bank, with this device passed as context.
                SystemPresetDataList[bankIndex].ImportFromHttp(this, retModel);
                return jsonPath;
            }
            catch (Exception)
            {
                DmmMessageDialog.Show(DmmDialogMessage.InvalidDataError);
                return null;
            }
        }

        /// <summary>
        /// Writes bank bankIndex as HTTP-shaped preset JSON. Without a path, a save dialog opens
        /// with the bank's name as the default file name, and cancelling returns null without an
        /// error. Any exception shows ProjectFileSaveFailedError and returns null; otherwise the
        /// written path is returned.
        /// </summary>
        public string ExportToFilePreset(int bankIndex, string path = null)
        {
            try
            {
                string filter = string.Join('|', "System Preset Files(*.json)", "*.json");
                string newPath = path ?? DmmFile.ShowSaveFileDialog(filter, SystemPresetDataList[bankIndex].PresetName.Value);
                if (newPath is null) { return null; }
                var dataModel = SystemPresetDataList[bankIndex].ExportToHttp();
                File.WriteAllText(newPath, PresetDataSerializer.ToJson(dataModel));
                return newPath;
            }
            catch (Exception)
            {
                DmmMessageDialog.Show(DmmDialogMessage.ProjectFileSaveFailedError);
                return null;
            }
        }
        #region Network

        /// <summary>
        /// Connect to device.
        /// This method will be called just after finding a network device.
        /// </summary>
        public async Task<bool> ConnectDevice(IATNDDeviceNetworkService networkService,
            DataSyncDirection syncDirection)
        {
            // The service and the ConnectedOnline state are set first, so that later sends, which
            // check both, go through. The discard callback lets the service report a lost link
            // back to this model.
            NetworkService.Value = networkService;
            ConnectionState.Value = DeviceConnectionState.ConnectedOnline;
            networkService.OnDiscard = OnNetworkDeviceDiscard;

            // Sync for device time
            await networkService.SendSetDateTimeCommand();
            // Handlers are registered before notice reception starts, so the first notices after
            // connect already find their actions.
            RegisterNotifyActions(networkService);
            networkService.StartReceiveNotify();
            // Keeps the MAC so that ConnectMissingDevice and auto-reconnect can find this unit
            // again.
            SystemSettings.Value.MacAddress.Value = networkService.MACAddress.Value;

            // When no WPF Application exists, the power-save wake-up is skipped.
            if (Application.Current != null)
            {
                // Runs on the UI thread, and the task returned by Invoke is awaited, so the
                // wake-up command completes before indicator state and sync begin.
                await Application.Current.Dispatcher.Invoke(async () =>
                {
                    // The service may have been discarded during the earlier awaits, for example
                    // through OnDiscard; in that case nothing is sent.
                    if (NetworkService.Value == null)
                    {
                        return;
                    }
                    // SendSetCommand is called directly, so the wake-up bypasses the state gate in
                    // SendSetCommandWhileOnline.
                    await SendSetCommand(new SetPowerSaveModeCommandParams { IsPowerSaveModeOn = false }, 0);
                });
            }

            // Loads the current error codes before syncing; the sync result then becomes the
            // connect result.
            await UpdateIndicatorState(networkService);
            return await SyncDevice(networkService, syncDirection);
        }

        /// <summary>
        /// Sync the device data.
        /// This method will be called after connection after connection device is established.
        /// </summary>
        public async Task<bool> SyncDevice(IATNDDeviceNetworkService networkService, DataSyncDirection syncDirection)
        {
            // Any direction other than the two known values throws ArgumentOutOfRangeException
            // before anything is sent.
            var isSucceed = syncDirection switch
            {
                DataSyncDirection.AppToDevice => await SyncAppToDevice(networkService),
                DataSyncDirection.DeviceToApp => await SyncDeviceToApp(networkService),
                _ => throw new ArgumentOutOfRangeException(nameof(syncDirection), syncDirection, "Invalid DataSyncDirection.")
            };
            // Keep-login starts only after a successful sync and only when login is enabled. For
            // AppToDevice, the enabled flag may just have been reloaded from the device.
            if (isSucceed && SystemSettings.Value.IsLoginEnabled.Value)
            {
                networkService.StartKeepLogin();
            }
            return isSucceed;
        }

        /// <summary>
        /// Sync the device data. (APP -> Device)
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SyncAppToDevice(IATNDDeviceNetworkService networkService)
        {
            // Both flags are captured by the continuation below. isSucceed starts true and each
            // failure branch clears it; isLatest decides whether the firmware warning is shown
            // afterwards.
            bool isSucceed = true;
            bool isLatest = true;
            // The whole upload runs as the dialog's continuation, marshalled to the UI thread,
            // with the async lambda's task returned through Invoke.
            DmmMessageDialog.ShowWithContinuation(DmmDialogMessage.PresetSavingMessage,
                () => Application.Current.Dispatcher.Invoke(async () =>
                    {
                        // Called before ExportToHttp, so any values it resets are already part of
                        // the exported data.
                        ParamsRollBack.RollBackToDefaultValue(networkService, this);
                        var currentData = ExportToHttp();
                        // Uploads the whole current data with authentication. The result carries
                        // both the login outcome and the REST response.
                        var uploadResult = await networkService.AuthenticatedHttpUploadCurrentDataAsync(currentData);
                        // A cancelled login abandons the connection entirely: the dialog is
                        // cleared, the sync reports failure and the network service is discarded.
                        if (uploadResult.Result == LoginResult.Cancel)
                        {
                            DmmMessageDialog.ClearDialog();
                            isSucceed = false;
                            await DiscardNetworkService();
                            return;
                        }
                        else if (!uploadResult.RestResponse.IsSuccessful)
                        {
                            // Any other upload failure keeps the connection but reports failure,
                            // and no presets are uploaded.
                            DmmMessageDialog.Show(DmmDialogMessage.DeviceNotRespondError);
                            DmmMessageDialog.ClearDialog();
                            isSucceed = false;
                            return;
                        }

                        // Presets are uploaded only after the current data was accepted.
                        await UploadAllPresets(networkService);

                        try
                        {
                            // The version check and the login reload are best effort: an exception
                            // leaves isLatest at its last value and the login settings as they
                            // were.
                            isLatest = await networkService.IsLatestCurrentVersionAsync();
                            await LoadLoginSettingsFromDevice();
                        }
                        catch (Exception)
                        {
                            // no operation
                        }

                        // The final result is the flash-write outcome: a fixed wait on older
                        // firmware, or the completion notice racing the timeout on newer firmware.
                        isSucceed = await AwaitFlashWriteNotifyBasedOnFirmware();
                    }
                )
            );
            if (!isLatest)
            {
                // Shown when the version check inside the continuation returned false.
                DmmMessageDialog.Show(DmmDialogMessage.FWversionUnsupportAlert);
            }
            return isSucceed;

            // Reads the login settings back with the unauthenticated download; any result other
            // than OK changes nothing. Missing values become false and empty strings.
            async Task LoadLoginSettingsFromDevice()
            {
                var currentDataResponse = await networkService.HttpDownloadCurrentDataAsync();
                if (currentDataResponse.Result == HttpResponseResult.OK)
                {
                    var loginSetting = currentDataResponse.Value.System.System.LoginSetting;
                    SystemSettings.Value.IsLoginEnabled.Value = loginSetting.Enable ?? false;
                    SystemSettings.Value.UserId.Value = loginSetting.UserId ?? "";
                    SystemSettings.Value.Password.Value = loginSetting.Password ?? "";
                }
            }
        }
        
        /// <summary>
        /// Sync the device data. (Device -> APP)
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SyncDeviceToApp(IATNDDeviceNetworkService networkService)
        {
            // Same capture pattern as SyncAppToDevice: the continuation clears isSucceed on
            // failure and may clear isLatest.
            bool isSucceed = true;
            bool isLatest = true;
            DmmMessageDialog.ShowWithContinuation(DmmDialogMessage.PresetLoadingMessage,
                () => Application.Current.Dispatcher.Invoke(async () =>
                    {
                        // Downloads the device's current data with authentication; here a
                        // cancelled login is signalled through ErrorReason rather than Result.
                        var currentDataResponse = await networkService.AuthenticatedHttpDownloadCurrentDataAsync();
                        // A cancelled login discards the network service, as in the upload
                        // direction.
                        if (currentDataResponse.ErrorReason == "Cancel")
                        {
                            isSucceed = false;
                            DmmMessageDialog.ClearDialog();
                            await DiscardNetworkService();
                            return;
                        }
                        else if (currentDataResponse.Result != HttpResponseResult.OK)
                        {
                            // Other failures show DeviceNotRespondError but keep the connection in
                            // place.
                            DmmMessageDialog.Show(DmmDialogMessage.DeviceNotRespondError);
                            isSucceed = false;
                            DmmMessageDialog.ClearDialog();
                            return;
                        }


                        // Only the second item of the preset information is used, as the name of
                        // the current preset.
                        var otherResult = await networkService.FetchPresetInformationAsync();
                        var bootupName = otherResult.Item2;
                        CurrentPresetData.Value.PresetName.Value = bootupName;

                        var model = currentDataResponse.Value;
                        try
                        {
                            // An import exception fails the sync before any stored bank is
                            // downloaded.
                            ImportFromHttp(model);
                        }
                        catch (Exception)
                        {
                            isSucceed = false;
                            DmmMessageDialog.ClearDialog();
                            return;
                        }

                        // Raises the project's room height if needed so that the imported
                        // installation height fits; nothing happens when this device has no
                        // ProjectDataModel parent.
                        this.GetParent<ProjectDataModel>()?.CeilRoomHeight(GetDeviceHeightLength());

                        // Downloads the banks one by one. A failed download or import leaves that
                        // bank's app data as it was and moves on. The 200 ms pause after each
                        // keeps the requests spaced, so 16 banks take at least 3.2 s.
                        foreach (var i in Enumerable.Range(0, SystemPresetDataList.Count))
                        {
                            var presetResponse = await networkService.HTTPDownloadPresetDataAsync(i);
                            if (presetResponse.Result == HttpResponseResult.OK)
                            {
                                try
                                {
                                    SystemPresetDataList[i].ImportFromHttp(this, presetResponse.Value);
                                }
                                catch (Exception)
                                {
                                    // Do nothing on importing failed
                                }
                            }
                            
                            // we use dispatcher here, so the non UI thread run in a different frame.
                            // see https://learn.microsoft.com/en-us/dotnet/desktop/wpf/threading/dispatcherframe?view=netframeworkdesktop-4.8
                            await Task.Delay(200);
                        }

                        try
                        {
                            isLatest = await networkService.IsLatestCurrentVersionAsync();
                        }
                        catch (Exception)
                        {
                            // no operation
                        }

                        // Device data becomes the new baseline: undo history restarts from it
                        // before the dialog closes.
                        UndoManager.Instance?.Clear();
                        UndoManager.Instance?.TakeSnapshot();
                        DmmMessageDialog.ClearDialog();
                    }
                )
            );

            if (!isLatest)
            {
                DmmMessageDialog.Show(DmmDialogMessage.FWversionUnsupportAlert);
            }
            return isSucceed;
        }
        
        /// <summary>
        /// Connect when the device missing.
        /// </summary>
        /// <returns>If success, true.</returns>
        public async Task<bool> ConnectMissingDevice(DataSyncDirection direction)
        {
            // Reconnects a Missing device by its stored MAC. Without a discovery service there is
            // nothing to do and true is returned. Otherwise the result is false unless the state
            // is Missing with no live service, the device is found and ConnectDevice succeeds.
            if (_deviceFindService == null)
            {
                return true;
            }

            if (ConnectionState.Value != DeviceConnectionState.Missing || NetworkService.Value != null)
            {
                return false;
            }

            var networkService = await _deviceFindService.FindDeviceAsync(SystemSettings.Value.MacAddress.Value);
            if (networkService == null)
            {
                return false;
            }

            return await ConnectDevice(networkService, direction);
        }
        
        /// <summary>
        /// Connection with the device after loading project.
        /// </summary>
        /// <returns>If success, true.</returns>
        public virtual async Task<(bool success, bool showCompatibilityWarning)> ConnectDeviceAfterLoadProject(bool needToAnalyze)
        {
            // Each early exit returns (true, false): nothing to reconnect counts as success with
            // no compatibility warning. The second value is true only when the user declines the
            // compatibility dialog and the analysis flagged a warning.
            if (_applicationDataModel == null)
            {
                return (true, false);
            }

            if (_deviceFindService == null)
            {
                return (true, false);
            }

            if (!_applicationDataModel.ApplicationConfig.IsAutoReconnectEnabled.Value)
            {
                return (true, false);
            }

            // A null MAC, as left by DisconnectDevice, means there is no device to look for.
            var tempMacAddress = SystemSettings.Value.MacAddress.Value;

            if (tempMacAddress == null)
            {
                return (true, false);
            }

            var direction = _applicationDataModel.ApplicationConfig.AutoReconnectDataDirection.Value;

            // finding a network device
            var networkService = await _deviceFindService.FindDeviceAsync(tempMacAddress);
            // Device not found: reconnect fails without a warning.
            if (networkService == null)
            {
                return(false, false);
            }
            else
            {
                // The firmware and app compatibility check runs only on request; answering No
                // aborts before any connection state changes.
                if (needToAnalyze)
                {
                    var analyzeResult = FirmwareAppCompatibilityAnalyzer.Analyze(
                        networkService, this);
                    if (analyzeResult.ShowCompatibilityDialog() == MessageBoxResult.No)
                    {
                        return (false, analyzeResult.Warning);
                    }
                }

                // The sync direction is the one read from the application config above.
                var connectResult = await ConnectDevice(networkService, direction);
                return (connectResult, false);
            }
        }

        /// <summary>
        /// Disconnect from device.
        /// </summary>
        public async Task DisconnectDevice(bool force = false)
        {
            // Discards the service, marks the device Disconnected and forgets its MAC, so the
            // auto-reconnect path returns early afterwards. An IOException from the discard is
            // swallowed, and the state and MAC updates are then skipped.
            try
            {
                await DiscardNetworkService(force);
                ConnectionState.Value = DeviceConnectionState.Disconnected;
                SystemSettings.Value.MacAddress.Value = null;
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Discard the network service.
        /// </summary>
        /// <returns>If discard was performed true, otherwise false.</returns>
        public virtual async Task<bool> DiscardNetworkService(bool force = false)
        {
            // Serialises discards so that OnNetworkDeviceDiscard and a flash-write timeout cannot
            // both tear down the same service; whoever comes second sees null and returns false.
            await _discardNetworkSemaphore.WaitAsync();
            try
            {
                if (NetworkService.Value == null)
                {
                    return false;
                }
                // force skips closing the WebSocket connections; RebootByNetworkSettingFlag uses
                // it after sending a reboot command.
                if (!force)
                {
                    await NetworkService.Value.DiscardAllWebSocketConnections();
                }
                // Stops keep-login and unregisters every notice action, so the handlers from
                // RegisterNotifyActions leave along with the service.
                await NetworkService.Value.StopKeepLogin();
                NetworkService.Value.UnregisterAllNotifyActions();
                // Removes the service from the discovery service before the reference is cleared.
                _deviceFindService?.RemoveDevice(NetworkService.Value);
                NetworkService.Value = null;
                return true;
            }
            finally
            {
                _discardNetworkSemaphore.Release();
            }
        }

        /// <summary>
        /// Switch to Online state.
        /// </summary>
        /// <param name="direction"> Data direction </param>
        public async Task ToOnline(DataSyncDirection direction)
        {
            // Switches an existing link back to online and syncs in the given direction; a failed
            // sync marks the device Missing but keeps the service. Without a service, nothing
            // changes.
            if (NetworkService.Value == null)
            {
                return;
            }

            ConnectionState.Value = DeviceConnectionState.ConnectedOnline;
            if (!await SyncDevice(NetworkService.Value, direction))
            {
                ConnectionState.Value = DeviceConnectionState.Missing;
            }
        }

        /// <summary>
        /// Changes only the state: the link stays open and notice handlers keep running, but
        /// SendSetCommandWhileOnline stops sending anything except mute.
        /// </summary>
        public void ToOffline()
        {
            if (NetworkService.Value == null)
            {
                return;
            }

            ConnectionState.Value = DeviceConnectionState.ConnectedOffline;
        }

        #region Network context methods

        /// <summary>
        /// Uploads one bank, with device index idx, only when online with a service; the upload and
        /// the flash-write wait run as the dialog's continuation.
        /// </summary>
        public void UploadPreset(int idx, IATNDDeviceNetworkService networkService)
        {
            if (networkService == null)
            {
                return;
            }
            if (ConnectionState.Value != DeviceConnectionState.ConnectedOnline)
            {
                return;
            }

            // Upload preset data
            DmmMessageDialog.ShowWithContinuation(DmmDialogMessage.PresetImportingMessage, async () =>
            {
                var data = SystemPresetDataList[idx].ExportToHttp();
                await networkService.HttpUploadPresetDataAsync(data, idx);
                await AwaitFlashWriteNotifyBasedOnFirmware();
            });
        }

        /// <summary>
        /// Uploads all banks in order, 200 ms apart, without a flash-write wait of its own;
        /// SyncAppToDevice waits once after the whole batch.
        /// </summary>
        public async Task UploadAllPresets(IATNDDeviceNetworkService networkService)
        {
            if (networkService == null)
            {
                return;
            }
            if (ConnectionState.Value != DeviceConnectionState.ConnectedOnline)
            {
                return;
            }

            // Upload preset data
            foreach (var i in Enumerable.Range(0, SystemPresetDataList.Count))
            {
                var data = SystemPresetDataList[i].ExportToHttp();
                await networkService.HttpUploadPresetDataAsync(data, i);
                await Task.Delay(200);
            }
        }

        /// <summary>
        /// Puts the device into power save. The command goes through SendSetCommandWhileOnline, so
        /// it is sent only in ConnectedOnline, and the state is then set to PowerSaveMode on the UI
        /// thread in any case.
        /// </summary>
        public async Task TurnOnPowerSaveMode()
        {
            if (NetworkService.Value == null)
            {
                return;
            }
            await SendSetCommandWhileOnline(new SetPowerSaveModeCommandParams { IsPowerSaveModeOn = true }, 0);
            Application.Current.Dispatcher.Invoke(() => 
            {
                ConnectionState.Value = DeviceConnectionState.PowerSaveMode;
            });
        }

        /// <summary>
        /// Wakes the device and moves to ConnectedOffline. SendSetCommand is called directly
        /// because in PowerSaveMode the online gate would drop the command.
        /// </summary>
        public async Task TurnOffPowerSaveMode()
        {
            await Application.Current.Dispatcher.Invoke(async () =>
            {
                if (NetworkService.Value == null)
                {
                    return;
                }
                await SendSetCommand(new SetPowerSaveModeCommandParams { IsPowerSaveModeOn = false }, 0);
            });
            Application.Current.Dispatcher.Invoke(() =>
            {
                ConnectionState.Value = DeviceConnectionState.ConnectedOffline;
            });
        }

        /// <summary>
        /// Callback handed to the network service in ConnectDevice. Invoke is not awaited here, so
        /// the callback returns once the async lambda reaches its first await, and the discard and
        /// state change finish afterwards on the UI thread.
        /// </summary>
        private void OnNetworkDeviceDiscard()
        {
            Application.Current.Dispatcher.Invoke(async () =>
            {
                var isDiscarded = await DiscardNetworkService();
                if (!isDiscarded)
                {
                    return;
                }

                // Only the call that actually discarded the network service reports the missing device,
                // so a device is discarded only once.
                ConnectionState.Value = DeviceConnectionState.Missing;
                DmmMessageDialog.Show(DmmDialogMessage.DeviceNotRespondError);
            });
        }

        #endregion
        #region Sync fundamentals

        /// <summary>
        /// Update the upper bound of the beam level from the installation height.
        /// </summary>
        /// <param name="height">Installation height.</param>
        public void UpdateInstallationHeight(Length height)
        {
            // Keeps a 100 mm margin below the device: a height of 3000 mm gives an upper bound of
            // 2900 mm, which the constructor's subscription then passes to the editor state.
            BeamLevelUpperBound.Value = height - Length.FromMm(100);
        }

        /// <summary>
        /// Wires one handler per notice type into the network service. Every handler except the
        /// flash-write one runs on the UI thread through Dispatcher.Invoke. Handlers that write
        /// editable settings pause the WebSocket senders first and resume them at the end, so
        /// values from the device are not sent straight back as set commands. The talker position
        /// and level meter handlers do not pause the senders.
        /// </summary>
        private void RegisterNotifyActions(IATNDDeviceNetworkService networkService)
        {
            networkService.RegisterNotifyAction(typeof(TalkerPositionNotifyCommandParams),
                x => Application.Current.Dispatcher.Invoke(() =>
                {
                    // Without editor state there is no view level to measure from, so talker
                    // notices are dropped.
                    if (EditorStateModel.Instance == null)
                    {
                        return;
                    }

                    var param = (TalkerPositionNotifyCommandParams)x;
                    var viewLevel = EditorStateModel.Instance.CurrentViewLevel.Value;
                    // Height of the device above the current view level: 3000 mm installed with a
                    // 1200 mm view level gives 1800 mm.
                    var installationHeight = DeviceSetupData.Value.InstallationHeight.Value.Mm - viewLevel.Mm;
                    var horizontalAngle = GetDeviceHorizontalAngle();
                    PositionMarkers.Value.UpdateTalkerPositions(param, installationHeight, horizontalAngle);
                })
            );

            networkService.RegisterNotifyAction(typeof(LevelMeterNotifyCommandParams),
                x => Application.Current.Dispatcher.Invoke(() =>
                {
                    // Meter slots map in fixed order: BeamChannel1 goes to the dynamic channel and
                    // BeamChannel2..6 to separate channels 1..5. The gain share ChannelList below
                    // uses index 0 for the dynamic channel and 1..5 for the separate ones, so it
                    // must hold at least six entries.
                    var param = (LevelMeterNotifyCommandParams)x;
                    var inputSetting = CurrentPresetData.Value.AudioInputSettings.Value;
                    var outputSetting = CurrentPresetData.Value.AudioOutputSettings.Value;

                    // Beam level
                    inputSetting.DynamicChannelSetting.Value.LevelMeterValue.Value =
                        param.Meter.BeamChannel1Value;
                    inputSetting.SeparateChannel1Setting.Value.LevelMeterValue.Value =
                        param.Meter.BeamChannel2Value;
                    inputSetting.SeparateChannel2Setting.Value.LevelMeterValue.Value =
                        param.Meter.BeamChannel3Value;
                    inputSetting.SeparateChannel3Setting.Value.LevelMeterValue.Value =
                        param.Meter.BeamChannel4Value;
                    inputSetting.SeparateChannel4Setting.Value.LevelMeterValue.Value =
                        param.Meter.BeamChannel5Value;
                    inputSetting.SeparateChannel5Setting.Value.LevelMeterValue.Value =
                        param.Meter.BeamChannel6Value;
                    // Analog in
                    inputSetting.AnalogChannelSetting.Value.LevelMeterValue.Value = param.Meter.Analog1Value;
                    // Voice lift level
                    inputSetting.VoiceliftChannelSetting.Value.LevelMeterValue.Value = param.Meter.VoiceLiftValue;
                    // AEC
                    inputSetting.AECLevelMeterValue.Value = param.Meter.AECERLValue;
                    // Automix level
                    outputSetting.AutoMixLevelMeterValue.Value = param.Meter.AutoMixValue;
                    // Analog Output
                    outputSetting.AnalogOutLevelMeterValue.Value = param.Meter.AnalogOutValue;

                    // GainShare Meter
                    // Dynamic ch
                    inputSetting.DynamicChannelSetting.Value.GainShareMeterValue.Value = param.Meter.GainShare.ChannelList[0].LevelValue;
                    // Separate ch1
                    inputSetting.SeparateChannel1Setting.Value.GainShareMeterValue.Value = param.Meter.GainShare.ChannelList[1].LevelValue;
                    // Separate ch2
                    inputSetting.SeparateChannel2Setting.Value.GainShareMeterValue.Value = param.Meter.GainShare.ChannelList[2].LevelValue;
                    // Separate ch3
                    inputSetting.SeparateChannel3Setting.Value.GainShareMeterValue.Value = param.Meter.GainShare.ChannelList[3].LevelValue;
                    // Separate ch4
                    inputSetting.SeparateChannel4Setting.Value.GainShareMeterValue.Value = param.Meter.GainShare.ChannelList[4].LevelValue;
                    // Separate ch5
                    inputSetting.SeparateChannel5Setting.Value.GainShareMeterValue.Value = param.Meter.GainShare.ChannelList[5].LevelValue;

                    // Dynamic ch
                    inputSetting.DynamicChannelSetting.Value.GainShareActiveStatus.Value = param.Meter.GainShare.ChannelList[0].ActiveStatus;
                    // Separate ch1
                    inputSetting.SeparateChannel1Setting.Value.GainShareActiveStatus.Value = param.Meter.GainShare.ChannelList[1].ActiveStatus;
                    // Separate ch2
                    inputSetting.SeparateChannel2Setting.Value.GainShareActiveStatus.Value = param.Meter.GainShare.ChannelList[2].ActiveStatus;
                    // Separate ch3
                    inputSetting.SeparateChannel3Setting.Value.GainShareActiveStatus.Value = param.Meter.GainShare.ChannelList[3].ActiveStatus;
                    // Separate ch4
                    inputSetting.SeparateChannel4Setting.Value.GainShareActiveStatus.Value = param.Meter.GainShare.ChannelList[4].ActiveStatus;
                    // Separate ch5
                    inputSetting.SeparateChannel5Setting.Value.GainShareActiveStatus.Value = param.Meter.GainShare.ChannelList[5].ActiveStatus;

                })
            );

            // Applies device name, ID, colour, DSP mode and voice-lift output. The setup-data
            // sender is paused too, because DeviceColorType lives in the setup data.
            networkService.RegisterNotifyAction(typeof(DeviceSettingNotifyCommandParams),
                x => Application.Current.Dispatcher.Invoke(() =>
                {
                    // Do not send some set commands from web socket.
                    CurrentPresetData.Value.UnregisterWebSocketSender();
                    DeviceSetupData.Value.UnregisterWebSocketSender();

                    var param = (DeviceSettingNotifyCommandParams)x;
                    var systemSetting = SystemSettings.Value;
                    var devicePosition = DeviceSetupData.Value;

                    systemSetting.DeviceName.Value = param.Name;

                    systemSetting.DeviceId.Value = param.DeviceId;
                    // Colour is written only when the notice carries one.
                    if (param.DeviceColor != null)
                    {
                        devicePosition.DeviceColorType.Value = (DeviceColorType)param.DeviceColor.Value;
                    }

                    // Without a VLSetting block, the top-level DspMode is used and a missing value
                    // becomes the enum member numbered 0. With that block, both DSP mode and
                    // voice-lift output come from it.
                    if (param.VLSetting == null)
                    {
                        systemSetting.DSPModeSetting.Value = (DSPMode)param.DspMode.GetValueOrDefault();
                    }
                    else
                    {
                        systemSetting.DSPModeSetting.Value = (DSPMode)param.VLSetting.DspMode;
                        systemSetting.VLOutputSetting.Value =
                            (VoiceLiftOutputSelect)param.VLSetting.VLOutputSetting;
                    }
                    // Revert the web socket sender.
                    DeviceSetupData.Value.RegisterWebSocketSender();
                    CurrentPresetData.Value.RegisterWebSocketSender();
                })
            );

            // Copies the four LED settings into the current preset's system model.
            networkService.RegisterNotifyAction(typeof(LEDSettingNotifyCommandParams),
                x => Application.Current.Dispatcher.Invoke(() =>
                {
                    CurrentPresetData.Value.UnregisterWebSocketSender();

                    var param = (LEDSettingNotifyCommandParams)x;
                    var presetSystemData = CurrentPresetData.Value.PresetSystemModel.Value;

                    presetSystemData.IsLEDDimmerEnabled.Value = param.LEDSetting.IsLEDDimmer;
                    presetSystemData.LEDPowerSaveModeColor.Value = param.LEDSetting.PowerSaveModeColor;
                    presetSystemData.LEDMuteColor.Value = param.LEDSetting.MuteColor;
                    presetSystemData.LEDUnmuteColor.Value = param.LEDSetting.UnMuteColor;

                    CurrentPresetData.Value.RegisterWebSocketSender();
                })
            );

            // Copies IP settings, the DanteSetting block, discovery, IP control and MAC; each
            // block is applied only when the notice carries it.
            networkService.RegisterNotifyAction(typeof(NetworkSettingNotifyCommandParams),
                x => Application.Current.Dispatcher.Invoke(() =>
                {
                    CurrentPresetData.Value.UnregisterWebSocketSender();

                    var param = (NetworkSettingNotifyCommandParams)x;
                    var systemSetting = SystemSettings.Value;
                    var presetSystemData = CurrentPresetData.Value.PresetSystemModel.Value;

                    // Parse Ip addresses both in success and failure cases (empty string is not null string and should be set).
                    if (param.IpSettings != null)
                    {
                        systemSetting.IpAddressFetchMode.Value =
                            (IpAddressFetchMode)param.IpSettings.Mode;
                        // ParseAndSetIpAddress writes IPAddress.None for an empty string and
                        // leaves the property unchanged when the text does not parse.
                        ParseAndSetIpAddress(systemSetting.IpAddress, param.IpSettings.IPAddress);
                        ParseAndSetIpAddress(systemSetting.SubnetMask, param.IpSettings.SubnetMask);
                        ParseAndSetIpAddress(systemSetting.DefaultGateway, param.IpSettings.DefaultGateway);
                    }

                    if (param.DanteSetting != null)
                    {
                        systemSetting.DanteNetworkConfiguration.Value =
                            param.DanteSetting.Configuration;
                        systemSetting.DanteLatency.Value = param.DanteSetting.Latency;
                        // Tx6SignalSetting goes into the current preset's system model rather than
                        // SystemSettings.
                        presetSystemData.Ch6OutputSource.Value =
                            (DanteCh6OutputSource)param.DanteSetting.Tx6SignalSetting;
                        systemSetting.DanteIpAddressFetchMode.Value =
                            (IpAddressFetchMode)param.DanteSetting.PrimaryIPSetting.Mode;
                        ParseAndSetIpAddress(systemSetting.DanteIpAddress,
                            param.DanteSetting.PrimaryIPSetting.IPAddress);
                        ParseAndSetIpAddress(systemSetting.DanteSubnetMask,
                            param.DanteSetting.PrimaryIPSetting.SubnetMask);
                        ParseAndSetIpAddress(systemSetting.DanteDefaultGateway,
                            param.DanteSetting.PrimaryIPSetting.DefaultGateway);
                    }

                    // Overwritten only when the notice carries a value; null keeps the app's
                    // value.
                    if (param.IsAllowDiscovery != null)
                    {
                        systemSetting.IsAllowDiscovery.Value = param.IsAllowDiscovery.Value;
                    }

                    if (param.IPControlSetting != null)
                    {
                        systemSetting.IpControlPortNumber.Value = param.IPControlSetting.Port;
                        systemSetting.IsIpControlNotificationEnabled.Value =
                            param.IPControlSetting.Notification;
                        systemSetting.IsIpControlCameraNotificationEnabled.Value =
                            param.IPControlSetting.IsCameraNotificationEnabled;
                        systemSetting.IsIpControlAudioNotificationEnabled.Value =
                            param.IPControlSetting.IsLevelNotificationEnabled;
                        ParseAndSetIpAddress(systemSetting.IpControlNotificationMultiCastAddress,
                            param.IPControlSetting.NotificationAddress);
                        systemSetting.IpControlNotificationMultiCastPortNumber.Value =
                            param.IPControlSetting.NotificationPort;
                    }
                    
                    // The MAC is replaced only when the notice carries one and
                    // PhysicalAddress.Parse accepts it.
                    if (param.MacAddress != null)
                    {
                        //無効なアドレス(取得不能時のaaaaa)がわたってきてもparse失敗で握りつぶす
                        //macは用途ないので保持しておく、IP等はparse失敗時にEmptyが入るのでそのままわたしてin/outさせたい
                        try
                        {
                            systemSetting.MacAddress.Value = PhysicalAddress.Parse(param.MacAddress);
                        }
                        catch (FormatException) {}
                    }

                    CurrentPresetData.Value.RegisterWebSocketSender();
                })
            );

            // Updates both GPI port settings in the current preset's system model.
            networkService.RegisterNotifyAction(typeof(GPISettingNotifyCommandParams),
                x => Application.Current.Dispatcher.Invoke(() =>
                {
                    CurrentPresetData.Value.UnregisterWebSocketSender();

                    var param = (GPISettingNotifyCommandParams)x;
                    var presetSystemData = CurrentPresetData.Value.PresetSystemModel.Value;

                    presetSystemData.GpiPortSettingPort1.Value = param.GPISetting.Value.Port1Setting;
                    presetSystemData.GpiPortSettingPort2.Value = param.GPISetting.Value.Port2Setting;

                    CurrentPresetData.Value.RegisterWebSocketSender();
                })
            );

            // Applies per-channel name, colour, gain, low cut, level and EQ. Channel numbers 1..6
            // map to the dynamic channel and separate channels 1..5; any other number is skipped.
            networkService.RegisterNotifyAction(typeof(BeamChannelNotifyCommandParams),
                x => Application.Current.Dispatcher.Invoke(() =>
                {
                    CurrentPresetData.Value.UnregisterWebSocketSender();

                    foreach (var item in ((BeamChannelNotifyCommandParams)x).BeamChannelList)
                    {
                        var inputSetting = CurrentPresetData.Value.AudioInputSettings.Value;
                        var channelSetting = item.ChannelNumber switch
                        {
                            1 => inputSetting.DynamicChannelSetting.Value,
                            2 => inputSetting.SeparateChannel1Setting.Value,
                            3 => inputSetting.SeparateChannel2Setting.Value,
                            4 => inputSetting.SeparateChannel3Setting.Value,
                            5 => inputSetting.SeparateChannel4Setting.Value,
                            6 => inputSetting.SeparateChannel5Setting.Value,
                            _ => null
                        };

                        if (channelSetting != null)
                        {
                            channelSetting.ChannelName.Value = item.ChannelName;
                            //color not supported yet on Ver 1.1.(must be 1.1.1~), cause color setting is different
                            if (networkService.FirmwareVersion.Value.CompareVersion("1.1.0") > 0)
                            {
                                // Colour is copied only when CompareVersion ranks the firmware
                                // above 1.1.0; otherwise the app keeps its own colour.
                                channelSetting.ChannelColor.Value = (ChannelColorType)item.ChannelColor;
                            }
                            channelSetting.MicInputGain.Value = item.InputGain;
                            channelSetting.IsLowCutEnabled.Value = item.IsLowCutEnabled;
                            channelSetting.Level.Value = item.Level;
                            var eq = channelSetting.EQSettings.Value;
                            // EQ values are copied field by field into the channel's existing EQ
                            // model.
                            ParseEQSettings(item.EQSetting, eq);
                        }
                    }

                    CurrentPresetData.Value.RegisterWebSocketSender();
                })
            );

            // Analog input: source, phantom power, name, level and EQ of the analog channel.
            networkService.RegisterNotifyAction(typeof(AnalogInputNotifyCommandParams),
                x => Application.Current.Dispatcher.Invoke(() =>
                {
                    CurrentPresetData.Value.UnregisterWebSocketSender();

                    var param = (AnalogInputNotifyCommandParams)x;
                    var inputSetting = CurrentPresetData.Value.AudioInputSettings.Value.AnalogChannelSetting.Value;

                    inputSetting.InputSource.Value = param.AnalogInputSource;
                    inputSetting.IsPhantomEnabled.Value = param.IsPhantomEnabled;
                    inputSetting.ChannelName.Value = param.ChannelName;
                    inputSetting.Level.Value = param.Level;

                    var eq = inputSetting.EQSettings.Value;
                    ParseEQSettings(param.EQSetting, eq);

                    CurrentPresetData.Value.RegisterWebSocketSender();
                })
            );

            // Auto-mix channel name and level go into the output settings.
            networkService.RegisterNotifyAction(typeof(AutoMixNotifyCommandParams),
                x => Application.Current.Dispatcher.Invoke(() =>
                {
                    CurrentPresetData.Value.UnregisterWebSocketSender();

                    var param = (AutoMixNotifyCommandParams)x;
                    var outputSetting = CurrentPresetData.Value.AudioOutputSettings.Value;
                    outputSetting.AutoMixChannelName.Value = param.ChannelName;
                    outputSetting.AutoMixLevel.Value = param.Level;

                    CurrentPresetData.Value.RegisterWebSocketSender();
                })
            );

            // AEC and noise canceller values. Integer codes from the device are cast directly to
            // the app enums, so both sides must share the same numbering.
            networkService.RegisterNotifyAction(typeof(AECNCNotifyCommandParams),
                x => Application.Current.Dispatcher.Invoke(() =>
                {
                    CurrentPresetData.Value.UnregisterWebSocketSender();

                    var param = (AECNCNotifyCommandParams)x;
                    var inputSetting = CurrentPresetData.Value.AudioInputSettings.Value;
                    inputSetting.IsAECEnabled.Value = param.AECSetting.IsEnabled;
                    inputSetting.AECReferenceType.Value = (AECReferenceType)param.AECSetting.Reference;
                    inputSetting.IsAECNonLinearProcessingEnabled.Value =
                        param.AECSetting.NonLinearProcessing.IsEnabled;
                    inputSetting.AECNonLinearProcessingSensitivity.Value =
                        (NonLinearProcessingSensitivity)param.AECSetting.NonLinearProcessing.Sensitivity;
                    inputSetting.IsNCEnabled.Value = param.NCSetting.IsEnabled;
                    inputSetting.NCAttenuationLevel.Value = param.NCSetting.NCAttenuationLevel;

                    CurrentPresetData.Value.RegisterWebSocketSender();
                })
            );

            // AGC enable and target level go into the input settings.
            networkService.RegisterNotifyAction(typeof(AGCNotifyCommandParams),
                x => Application.Current.Dispatcher.Invoke(() =>
                {
                    CurrentPresetData.Value.UnregisterWebSocketSender();

                    var param = (AGCNotifyCommandParams)x;
                    var inputSetting = CurrentPresetData.Value.AudioInputSettings.Value;
                    inputSetting.IsAGCEnabled.Value = param.AGCSetting.IsEnabled;
                    inputSetting.AGCTargetLevel.Value = param.AGCSetting.TargetLevel;

                    CurrentPresetData.Value.RegisterWebSocketSender();
                })
            );

            // Gain share mode plus per-channel enable and weight, with the same 1..6 channel
            // mapping as the beam channel notice; unknown channel numbers are skipped.
            networkService.RegisterNotifyAction(typeof(GainShareNotifyCommandParams),
                x => Application.Current.Dispatcher.Invoke(() =>
                {
                    CurrentPresetData.Value.UnregisterWebSocketSender();

                    var param = (GainShareNotifyCommandParams)x;
                    var inputSetting = CurrentPresetData.Value.AudioInputSettings.Value;
                    inputSetting.GainShareMode.Value = param.GainShareMode;
                    foreach (var state in param.GainShareSetting)
                    {
                        var settingChannel = state.ChannelNumber switch
                        {
                            1 => inputSetting.DynamicChannelSetting.Value,
                            2 => inputSetting.SeparateChannel1Setting.Value,
                            3 => inputSetting.SeparateChannel2Setting.Value,
                            4 => inputSetting.SeparateChannel3Setting.Value,
                            5 => inputSetting.SeparateChannel4Setting.Value,
                            6 => inputSetting.SeparateChannel5Setting.Value,
                            _ => null
                        };

                        if (settingChannel != null)
                        {
                            settingChannel.IsGainShareEnabled.Value = state.IsEnabled;
                            settingChannel.GainShareWeight.Value = state.Weight;
                        }
                    }

                    CurrentPresetData.Value.RegisterWebSocketSender();
                })
            );

            networkService.RegisterNotifyAction(typeof(VoiceLiftNotifyCommandParams),
                x => Application.Current.Dispatcher.Invoke(() =>
                {
                    CurrentPresetData.Value.UnregisterWebSocketSender();

                    var param = (VoiceLiftNotifyCommandParams)x;
                    var inputSetting = CurrentPresetData.Value.AudioInputSettings.Value;
                    // The device counts the processing level one lower than the app: device value
                    // 0 becomes app level 1.
                    inputSetting.ProcessingLevel.Value = param.VoiceLiftSetting.ProcessingLevel + 1;

                    CurrentPresetData.Value.RegisterWebSocketSender();
                })
            );

            // Reads only OutputChannel1Setting; its unity setting, name and level are copied.
            networkService.RegisterNotifyAction(typeof(AnalogOutNotifyCommandParams),
                x => Application.Current.Dispatcher.Invoke(() =>
                {
                    CurrentPresetData.Value.UnregisterWebSocketSender();

                    var param = (AnalogOutNotifyCommandParams)x;
                    var outputSetting = CurrentPresetData.Value.AudioOutputSettings.Value;
                    outputSetting.AnalogOutputUnity.Value =
                        (AnalogOutputUnity)param.OutputChannel1Setting.UnitySetting;
                    outputSetting.AnalogOutputChannelName.Value = param.OutputChannel1Setting.Name;
                    outputSetting.AnalogOutputLevel.Value = param.OutputChannel1Setting.Level;

                    CurrentPresetData.Value.RegisterWebSocketSender();
                })
            );

            // Voice-lift channel name, gain, colour, level and EQ. Unlike beam channels, its
            // colour is copied without a firmware check.
            networkService.RegisterNotifyAction(typeof(VoiceLiftChNotifyCommandParams),
                x => Application.Current.Dispatcher.Invoke(() =>
                {
                    CurrentPresetData.Value.UnregisterWebSocketSender();

                    var param = (VoiceLiftChNotifyCommandParams)x;
                    var voiceLiftSetting = CurrentPresetData.Value.AudioInputSettings.Value.VoiceliftChannelSetting
                        .Value;
                    voiceLiftSetting.ChannelName.Value = param.ChannelName;
                    voiceLiftSetting.MicInputGain.Value = param.InputGain;
                    voiceLiftSetting.ChannelColor.Value = (ChannelColorType)param.ChannelColor;
                    voiceLiftSetting.Level.Value = param.Level;
                    ParseEQSettings(param.EQSettings, voiceLiftSetting.EQSettings.Value);

                    CurrentPresetData.Value.RegisterWebSocketSender();
                })
            );

            // Also pauses this model's own sender, because the handler writes IsDeviceMute, whose
            // change would otherwise trigger SendMuteSetting and send the mute straight back.
            networkService.RegisterNotifyAction(typeof(MuteNotifyCommandParams),
                x => Application.Current.Dispatcher.Invoke(() =>
                {
                    UnregisterWebSocketSender();
                    CurrentPresetData.Value.UnregisterWebSocketSender();

                    var param = (MuteNotifyCommandParams)x;
                    var inputSetting = CurrentPresetData.Value.AudioInputSettings.Value;
                    var outputSetting = CurrentPresetData.Value.AudioOutputSettings.Value;
                    foreach (var item in param.MuteData.BeamChannelMuteSettingList)
                    {
                        var channelSetting = item.ChannelNumber switch
                        {
                            1 => inputSetting.DynamicChannelSetting.Value,
                            2 => inputSetting.SeparateChannel1Setting.Value,
                            3 => inputSetting.SeparateChannel2Setting.Value,
                            4 => inputSetting.SeparateChannel3Setting.Value,
                            5 => inputSetting.SeparateChannel4Setting.Value,
                            6 => inputSetting.SeparateChannel5Setting.Value,
                            _ => null
                        };

                        if (channelSetting != null)
                        {
                            channelSetting.IsMuteEnabled.Value = item.IsMute;
                        }
                    }

                    outputSetting.IsAnalogOutputMute.Value = param.MuteData.IsOutputChannel1Mute;
                    outputSetting.IsAutoMixMute.Value = param.MuteData.IsAutoMixMute;
                    inputSetting.VoiceliftChannelSetting.Value.IsMuteEnabled.Value =
                        param.MuteData.IsVoiceLiftMute;
                    IsDeviceMute.Value = param.MuteData.IsDeviceMute;

                    RegisterWebSocketSender();
                    CurrentPresetData.Value.RegisterWebSocketSender();
                })
            );

            // Refreshes the views. For bank numbers 1..16 it then runs RecallPreset with fromUi
            // false, so the bank is copied into the current preset without sending a recall back;
            // other bank numbers only refresh. The senders stay paused across the whole recall.
            networkService.RegisterNotifyAction(typeof(PresetNotifyCommandParams),
                x => Application.Current.Dispatcher.Invoke(async () =>
                {
                    CurrentPresetData.Value.UnregisterWebSocketSender();

                    EditorStateModel.Instance?.IncreaseViewRefreshCounter();

                    DmmAudioChColorRefreshEvent.Publish(this);

                    var param = (PresetNotifyCommandParams)x;
                    if (param.BankNumber != 0 && 1 <= param.BankNumber && param.BankNumber <= 16)
                    {
                        await RecallPreset(param.BankNumber - 1, false, param.PresetName);
                    }
                    EditorStateModel.Instance?.UpdateDeviceSelection(this, null);
                    CurrentPresetData.Value.RegisterWebSocketSender();
                })
            );

            // An enabled notice forces PowerSaveMode. A disabled one moves only PowerSaveMode back
            // to ConnectedOffline and leaves any other state untouched.
            networkService.RegisterNotifyAction(typeof(PowerSaveModeNotifyCommandParams),
                x => Application.Current.Dispatcher.Invoke(() =>
                {
                    CurrentPresetData.Value.UnregisterWebSocketSender();

                    var param = (PowerSaveModeNotifyCommandParams)x;
                    if (param.IsPowerSaveModeEnabled)
                    {
                        ConnectionState.Value = DeviceConnectionState.PowerSaveMode;
                    }
                    else if (ConnectionState.Value == DeviceConnectionState.PowerSaveMode)
                    {
                        ConnectionState.Value = DeviceConnectionState.ConnectedOffline;
                    }
                    
                    CurrentPresetData.Value.RegisterWebSocketSender();
                })
            );

            // Logging enable and destination go into the system settings.
            networkService.RegisterNotifyAction(typeof(LoggingNotifyCommandParams),
                x => Application.Current.Dispatcher.Invoke(() =>
                {
                    CurrentPresetData.Value.UnregisterWebSocketSender();

                    var param = (LoggingNotifyCommandParams)x;
                    var systemSetting = SystemSettings.Value;
                    systemSetting.IsLoggingEnabled.Value = param.LogSettings.IsEnabled;
                    systemSetting.LogDestination.Value = param.LogSettings.Destination;
                    CurrentPresetData.Value.RegisterWebSocketSender();
                })
            );

            // Runs on the thread the notice arrives on, without Dispatcher.Invoke. A notice is
            // acted on only while a flash-write wait is pending: the handler cancels the timeout
            // timer and clears the field, which ends the polling in CreateTimerForFlashWrite, then
            // shows the result.
            networkService.RegisterNotifyAction(typeof(FlashWriteCompleteNoticeCommandParams),
                async x =>
                {
                    if (EditorStateModel.Instance == null)
                    {
                        return;
                    }
                    var param = (FlashWriteCompleteNoticeCommandParams)x;
                    if (_timer_flashwrite == null)
                    {
                        return;
                    }
                    _timer_flashwrite.Dispose();
                    _timer_flashwrite = null;
                    UpdateDialogForFinishingFlashWrite(param.FlashWriteStatus, false);
                    
                    // A reboot for network settings follows only a successful write.
                    if (!param.FlashWriteStatus)
                    {
                        return;
                    }

                    await RebootByNetworkSettingFlag(networkService);
                }
            );

            // Camera notice: both cameras, talk and silence timing, and the camera preset pairs;
            // each block is optional and skipped when null.
            networkService.RegisterNotifyAction(typeof(CameraSettingNoticeCommandParams),
                x => Application.Current.Dispatcher.Invoke(() =>
                {
                    CurrentPresetData.Value.UnregisterWebSocketSender();

                    var cameraSetting = (CameraSettingNoticeCommandParams)x;
                    var systemSetting = SystemSettings.Value;
                    var presetSystemSetting = CurrentPresetData.Value.PresetSystemModel.Value;
                    if (cameraSetting.CameraSettings.Camera1 != null)
                    {
                        systemSetting.Camera1Enable.Value = cameraSetting.CameraSettings.Camera1.Enable;
                        systemSetting.Camera1Protocol.Value = cameraSetting.CameraSettings.Camera1.Protocol;
                        systemSetting.Camera1PortNumber.Value = cameraSetting.CameraSettings.Camera1.Port;
                        ParseAndSetIpAddress(systemSetting.Camera1IpAddress,
                            cameraSetting.CameraSettings.Camera1.IpAddress);
                    }

                    if (cameraSetting.CameraSettings.Camera2 != null)
                    {
                        systemSetting.Camera2Enable.Value = cameraSetting.CameraSettings.Camera2.Enable;
                        systemSetting.Camera2Protocol.Value = cameraSetting.CameraSettings.Camera2.Protocol;
                        // Camera 2's port is taken from the notice only when its protocol is 0;
                        // other protocols keep the app's port.
                        systemSetting.Camera2PortNumber.Value =
                            cameraSetting.CameraSettings.Camera2.Protocol == 0
                                ? cameraSetting.CameraSettings.Camera2.Port
                                : systemSetting.Camera2PortNumber.Value;
                        ParseAndSetIpAddress(systemSetting.Camera2IpAddress,
                            cameraSetting.CameraSettings.Camera2.IpAddress);
                    }

                    if (cameraSetting.CameraSettings.TalkSettings != null)
                    {
                        presetSystemSetting.TimeToRecallCameraPreset.Value =
                            cameraSetting.CameraSettings.TalkSettings.TimeToPresetRecall;
                    }

                    if (cameraSetting.CameraSettings.SilenceSettings != null)
                    {
                        presetSystemSetting.TimeToGoBackHome.Value =
                            cameraSetting.CameraSettings.SilenceSettings.TimeToGoBackHome;
                        presetSystemSetting.IsSilenceSettingEnable.Value =
                            cameraSetting.CameraSettings.SilenceSettings.Enable;
                        presetSystemSetting.DefaultCameraPosition.Value =
                            cameraSetting.CameraSettings.SilenceSettings.Position;
                    }

                    if (cameraSetting.CameraPresets != null)
                    {
                        // A preset list in the notice replaces the current one entirely, in notice
                        // order.
                        CurrentPresetData.Value.CameraGroupPresetList.Clear();
                        foreach (var cameraPreset in cameraSetting.CameraPresets)
                        {
                            var cameraPair = new CameraPair { Group = cameraPreset.Group, Preset = cameraPreset.Preset };
                            CurrentPresetData.Value.CameraGroupPresetList.Add(cameraPair);
                        }
                    }

                    CurrentPresetData.Value.RegisterWebSocketSender();
                })
            );

            // Applies the Lanrorio status and error codes. An Error block adds or removes its code
            // according to State; without one, GeneralError is added. The Lanrorio error is always
            // passed in, and AddToErrorStateList ignores null, 0 and duplicates.
            networkService.RegisterNotifyAction(typeof(IndicatorStateNoticeCommandParams),
                x => Application.Current.Dispatcher.Invoke(() =>
                {
                    CurrentPresetData.Value.UnregisterWebSocketSender();

                    var param = (IndicatorStateNoticeCommandParams)x;
                    LanrorioStatus.Value = param.LanrorioState.State;
                    if (param.Error != null)
                    {
                        if (param.Error.State)
                        {
                            AddToErrorStateList(param.Error.Error);
                        }
                        else
                        {
                            RemoveFromErrorStateList(param.Error.Error);
                        }
                    }
                    else
                    {
                        AddToErrorStateList(param.GeneralError);
                    }

                    AddToErrorStateList(param.LanrorioState.Error);
                    CurrentPresetData.Value.RegisterWebSocketSender();
                })
            );

            networkService.RegisterNotifyAction(typeof(BeamSettingNoticeCommandParams),
                x => Application.Current.Dispatcher.Invoke(() =>
                {
                    CurrentPresetData.Value.UnregisterWebSocketSender();

                    var param = (BeamSettingNoticeCommandParams)x;
                    // Room type arrives as an integer and is cast straight to RoomType.
                    CurrentPresetData.Value.PresetSystemModel.Value.RoomType.Value = (RoomType)param.RoomType;
                    CurrentPresetData.Value.RegisterWebSocketSender();
                })
            );

            // Login enable, user ID and password from the device replace the app's values.
            networkService.RegisterNotifyAction(typeof(UserAccessNoticeCommandParams),
                x => Application.Current.Dispatcher.Invoke(() =>
                {
                    CurrentPresetData.Value.UnregisterWebSocketSender();

                    var param = (UserAccessNoticeCommandParams)x;
                    var systemSetting = SystemSettings.Value;
                    systemSetting.IsLoginEnabled.Value = param.IsLoginEnabled;
                    systemSetting.UserId.Value = param.UserId;
                    systemSetting.Password.Value = param.Password;
                    CurrentPresetData.Value.RegisterWebSocketSender();
                })
            );
        }

        #endregion
        #endregion
        #region System Setting

        /// <summary>
        /// Called on copying Audio Ch data performed
        /// </summary>
        public void DoAudioChCopy(AudioEditorStateModel audioState)
        {
            // Delegates the channel copy to the current preset's input settings.
            CurrentPresetData.Value.AudioInputSettings.Value.DoAudioChCopy(audioState);
        }

        /// <summary>
        /// Initial error load after connect. The tuple holds the general error, the Lanrorio status
        /// and the Lanrorio error, in that order.
        /// </summary>
        public async Task UpdateIndicatorState(IATNDDeviceNetworkService networkService)
        {
            if (networkService == null)
            {
                return;
            }

            //initial update
            var result = await networkService.FetchErrorIndicatorStateAsync();
            var error = result.Item1;
            var atlStatus = result.Item2;
            var atlError = result.Item3;

            LanrorioStatus.Value = atlStatus;
            AddToErrorStateList(error);
            AddToErrorStateList(atlError);
        }


        /// <summary>
        /// Adds a code unless it is null, 0 or already present. When the list already holds
        /// ErrorStateListMax (60) codes, the oldest at index 0 is removed first, so adding code 7
        /// to a full list leaves 60 entries with 7 last.
        /// </summary>
        public void AddToErrorStateList(int? errorCode)
        {
            if (errorCode is null or 0)
            {
                return;
            }

            if (ErrorStateList.Contains((int)errorCode))
            {
                return;
            }

            if (ErrorStateList.Count >= ErrorStateListMax)
            {
                //Remove oldest error
                ErrorStateList.RemoveAt(0);
            }

            ErrorStateList.Add((int)errorCode);
        }

        /// <summary>
        /// Removes one occurrence; null, 0 and codes not in the list change nothing.
        /// </summary>
        public void RemoveFromErrorStateList(int? errorCode)
        {
            if (errorCode is null or 0)
            {
                return;
            }

            ErrorStateList.Remove((int)errorCode);
        }

        /// <summary>
        /// Maps a code to indicator text. Four known codes have fixed messages, and any other
        /// becomes its four-digit hex form: 1000 gives Error (03E8). Null and 0 give an empty
        /// string.
        /// </summary>
        public string CreateIndicatorMessageFromErrorCode(int? errorCode)
        {
            if (errorCode == null)
            {
                return "";
            }
            if (errorCode == 0)
            {
                return "";
            }
            string errorMessage;
            if (errorCode != null)
            {
                int code = (int)errorCode;
                errorMessage = code switch
                {
                    542 => "DSP Communication Error",
                    543 => "SubMCU Communication Error",
                    544 => "Camera Communication Error",
                    1554 => "LanrorioID Duplication",
                    _ => $"Error ({code:X4})"
                };
            }
            else
            {
                errorMessage = "";
            }

            return errorMessage;
        }

        /// <summary>
        /// Acknowledges the first error: the delete command for that code is sent on a background
        /// task, while the entry is removed from the list right away without waiting for the
        /// device. An empty list does nothing.
        /// </summary>
        public void ClearErrorIndication()
        {
            if (ErrorStateList.Count <= 0)
            {
                return;
            }

            int errorCode = ErrorStateList.FirstOrDefault();

            if (errorCode == default)
            {
                return;
            }

            // Fire-and-forget task; its result is not observed here, and SendSetCommand may still
            // mark the device Missing on a network error.
            _ = System.Threading.Tasks.Task.Run(async () =>
            {
                if (NetworkService.Value == null)
                {
                    return;
                }
                var commandParams = new SetDeleteErrorCommandParams { ErrorCode = errorCode };
                await SendSetCommand(commandParams, 0);
            });

            // remove error actively
            ErrorStateList.RemoveAt(0);
        }

        #endregion

        #region WebSocket Commands

        /// <summary>
        /// Closes the progress dialog on the UI thread and reports the flash-write result. A
        /// timeout shows the no-response error, marks the device Missing and discards the service;
        /// otherwise a null result counts as failure.
        /// </summary>
        private void UpdateDialogForFinishingFlashWrite(bool? result, bool timeout)
        {
            if (Application.Current == null)
            {
                return;
            }

            bool _result = result ?? false;
            Application.Current.Dispatcher.Invoke(async () =>
                {
                    DmmMessageDialog.ClearDialog();
                    if (timeout)
                    {
                        DmmMessageDialog.Show(DmmDialogMessage.DeviceNotRespondError);
                        ConnectionState.Value = DeviceConnectionState.Missing;
                        await DiscardNetworkService();
                    }
                    else
                    {
                        DmmMessageDialog.Show(_result ? DmmDialogMessage.PresetCompleteMessage : DmmDialogMessage.flashWriteError);
                    }
                }
            );
        }

        /// <summary>
        /// Acts only when the editor marked a network-settings write. It clears the flag, sends
        /// reboot, waits 500 ms, then disconnects with force, so no WebSocket close is attempted on
        /// the rebooting device. EditorStateModel.Instance must be non-null here.
        /// </summary>
        private async Task RebootByNetworkSettingFlag(IATNDDeviceNetworkService networkService)
        {
            if (EditorStateModel.Instance.IsNetworkSettingWriting)
            {
                EditorStateModel.Instance.IsNetworkSettingWriting = false;
                await networkService.SendRebootCommand();
                await Task.Delay(500);
                await Application.Current.Dispatcher.Invoke(async () => { await DisconnectDevice(true); });
            }
        }

        /// <summary>
        /// Starts a one-shot timeout of PresetLoadTimeSec seconds, stored in _timer_flashwrite, and
        /// polls once a second until that field turns null. The completion notice handler or the
        /// timer itself clears it; either way the loop exits and true is returned. A parallel delay
        /// of the same length returns false if it finishes first.
        /// </summary>
        private async Task<bool> CreateTimerForFlashWrite()
        {
            _timer_flashwrite = Observable.Timer(TimeSpan.FromSeconds(ApplicationBehavior.Instance.PresetLoadTimeSec)).Subscribe(_ =>
            {
                _timer_flashwrite.Dispose();
                _timer_flashwrite = null;
                UpdateDialogForFinishingFlashWrite(null, timeout: true);
            });
            Task timeup = Task.Delay(TimeSpan.FromSeconds(ApplicationBehavior.Instance.PresetLoadTimeSec));
            // Example with PresetLoadTimeSec 30: a notice after 12 s clears the field, and the
            // next poll, at about 13 s, sees it and returns true.
            while (_timer_flashwrite != null)
            {
                if (await Task.WhenAny(Task.Delay(1000), timeup) == timeup)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Chooses how to wait for a flash write by firmware version. No service counts as a
        /// timeout: the dialog shows the error and false is returned.
        /// </summary>
        public async Task<bool> AwaitFlashWriteNotifyBasedOnFirmware()
        {
            var networkService = NetworkService.Value;
            if (networkService == null)
            {
                UpdateDialogForFinishingFlashWrite(null, timeout: true);
                return false;
            }
            Version firmware = new Version($"{networkService.FirmwareVersion.Value}.0");
            if (firmware.CompareTo(TIMER_COMPATI_VERSION) < 0)
            {
                // On older firmware, success is assumed after a fixed wait: 20 s for a
                // network-settings write, otherwise PresetLoadWaitSec. A reboot may follow.
                await Task.Delay(TimeSpan.FromSeconds(
                    EditorStateModel.Instance.IsNetworkSettingWriting
                        ? 20
                        : ApplicationBehavior.Instance.PresetLoadWaitSec
                ));

                UpdateDialogForFinishingFlashWrite(true, false);

                await RebootByNetworkSettingFlag(networkService);

                return true;
            }

            return await CreateTimerForFlashWrite();
        }

        /// <summary>
        /// Set a command via web socket if the network service found.
        /// The actual process is wrapped by SetCommandSender
        /// to avoid command duplication.
        /// </summary>
        /// <param name="commandParams"> Command parameters. </param>
        /// <param name="identifierOffset"> Identifier offset to ensure the uniqueness. </param>
        public async Task SendSetCommandWhileOnline(IDmmWebSocketCommandParams commandParams, int identifierOffset)
        {
            // Sends only in ConnectedOnline, except that a command named mute also goes out in
            // ConnectedOffline; every other state drops the command silently.
            if (ConnectionState.Value != DeviceConnectionState.ConnectedOnline)
            {
                if (ConnectionState.Value != DeviceConnectionState.ConnectedOffline || commandParams.Name != "mute")
                {
                    return;
                }
            }

            //AssignIdentifier
            int identifier = commandParams.Name.GetHashCode() + identifierOffset;
            // The identifier is the command name's string hash plus the offset, so equal names
            // with equal offsets share one identifier. String hashes in .NET Core vary between
            // process runs, so the value is only meaningful within one session.
            await SendSetCommand(commandParams, identifier);
        }

        /// <summary>
        /// Sends one set command and reacts by result. OK and null responses return quietly;
        /// NetworkError and TimedOut mark the device Missing and drop the service; any other result
        /// is ignored. Without a service it does nothing.
        /// </summary>
        public virtual async Task SendSetCommand(IDmmWebSocketCommandParams commandParams, int identifier)
        {
            if (NetworkService.Value == null)
            {
                return;
            }
            var cmd = new WebSocketCommand(DmmWebSocketCommandType.Set, commandParams.Name, commandParams);
            var response = await NetworkService.Value.SendSetWebSocketCommand(cmd, identifier);
            if (response == null)
            {
                return;
            }

            if (response.Result == WebSocketResponseResult.OK)
            {
                return;
            }

            if (response.Result == WebSocketResponseResult.NetworkError ||
                response.Result == WebSocketResponseResult.TimedOut)
            {
                // This path neither takes the discard semaphore nor stops keep-login. It calls
                // DiscardThisService and removes the device from discovery before clearing the
                // reference.
                ConnectionState.Value = DeviceConnectionState.Missing;
                NetworkService.Value?.DiscardThisService();
                if (NetworkService.Value != null)
                {
                    _deviceFindService?.RemoveDevice(NetworkService.Value);
                }

                NetworkService.Value = null;
                return;
            }
        }

        /// <summary>
        /// Send polar coordinate data senes via Http.
        /// </summary>
        public async Task SendPolarData(Domains.CartesianToPolar.AngleStateBuffer polarBuffer)
        {
            // Uploads the polar buffer over HTTP only when online with a service.
            if (ConnectionState.Value != DeviceConnectionState.ConnectedOnline)
            {
                return;
            }
            var networkService = NetworkService.Value;
            if (networkService == null)
            {
                return;
            }
            await networkService.HttpUploadPolarCoordinateDataAsync(polarBuffer.Buffer);
        }

        /// <summary>
        /// Asks the current preset's beam settings to send their polar data, and only when online.
        /// </summary>
        public async Task RequestUpdatePolarData()
        {
            if (ConnectionState.Value != DeviceConnectionState.ConnectedOnline)
            {
                return;
            }
            await CurrentPresetData.Value.BeamSettings.Value.SendPolarData();
        }

        /// <summary>
        /// Builds a full mute snapshot on a thread-pool task and sends it through the online gate,
        /// so it also goes out in ConnectedOffline. The caller does not wait for it.
        /// </summary>
        public void SendMuteSetting(int identifier)
        {
            Task.Run(async () =>
            {
                var inputSetting = CurrentPresetData.Value.AudioInputSettings.Value;
                var outputSetting = CurrentPresetData.Value.AudioOutputSettings.Value;
                var param = new SetMuteSettingCommandParams
                {
                    Mute = new SetMuteSettingCommandParams.MuteSettings
                    {
                        BeamChannelMuteSettingList = new List<SetMuteSettingCommandParams.BeamChannelMuteSettings>
                        {
                            new SetMuteSettingCommandParams.BeamChannelMuteSettings
                            {
                                // Channel numbers follow the same order as the notice handlers: 1
                                // is the dynamic channel and 2..6 are separate channels 1..5.
                                ChannelNumber = 1,
                                IsMute = inputSetting.DynamicChannelSetting.Value.IsMuteEnabled.Value
                            },
                            new SetMuteSettingCommandParams.BeamChannelMuteSettings
                            {
                                ChannelNumber = 2,
                                IsMute = inputSetting.SeparateChannel1Setting.Value.IsMuteEnabled.Value
                            },
                            new SetMuteSettingCommandParams.BeamChannelMuteSettings
                            {
                                ChannelNumber = 3,
                                IsMute = inputSetting.SeparateChannel2Setting.Value.IsMuteEnabled.Value
                            },
                            new SetMuteSettingCommandParams.BeamChannelMuteSettings
                            {
                                ChannelNumber = 4,
                                IsMute = inputSetting.SeparateChannel3Setting.Value.IsMuteEnabled.Value
                            },
                            new SetMuteSettingCommandParams.BeamChannelMuteSettings
                            {
                                ChannelNumber = 5,
                                IsMute = inputSetting.SeparateChannel4Setting.Value.IsMuteEnabled.Value
                            },
                            new SetMuteSettingCommandParams.BeamChannelMuteSettings
                            {
                                ChannelNumber = 6,
                                IsMute = inputSetting.SeparateChannel5Setting.Value.IsMuteEnabled.Value
                            },
                        },
                        IsOutputChannel1Mute = outputSetting.IsAnalogOutputMute.Value,
                        IsAutoMixChannel1Mute = outputSetting.IsAutoMixMute.Value,
                        IsVoiceLiftChannelMute = inputSetting.VoiceliftChannelSetting.Value.IsMuteEnabled.Value,
                        IsDeviceMute = IsDeviceMute.Value,
                    }
                };
                await SendSetCommandWhileOnline(param, identifier);
            });
        }

        #endregion

        #region Getter of Models

        /// <summary>
        /// Installation height in millimetres; GetDeviceHeightLength returns the same value as a
        /// Length.
        /// </summary>
        public double GetDeviceHeight()
        {
            return DeviceSetupData.Value.InstallationHeight.Value.Mm;
        }

        public Length GetDeviceHeightLength()
        {
            return DeviceSetupData.Value.InstallationHeight.Value;
        }

        public int GetDeviceHorizontalAngle()
        {
            return DeviceSetupData.Value.HorizontalAngle.Value;
        }

        /// <summary>
        /// Delegates to the beam settings, which test the areas against a new angle and height.
        /// </summary>
        public bool IsAngleOfSoundCollectionAreaValid(int newValue, Length newHeight)
        {
            return CurrentPresetData.Value.BeamSettings.Value.IsInSoundCollectionArea(newValue, newHeight);
        }

        /// <summary>
        /// A new installation height is valid when every dynamic, separate, exclusion and camera
        /// area has a ViewLevel at or below it; with no areas, any height passes. Areas at 1200 and
        /// 1500 mm accept 1500 mm but reject 1400 mm.
        /// </summary>
        public bool IsDeviceHeightValid(Length newValue)
        {
            var beamSettings = CurrentPresetData.Value.BeamSettings.Value;
            if (beamSettings.DynamicAreaList.Count == 0 &&
                beamSettings.SeparateChannelList.Count == 0 &&
                beamSettings.ExclusionAreaList.Count == 0 &&
                beamSettings.CameraAreaList.Count == 0)
            {
                return true;
            }

            return beamSettings.DynamicAreaList.Concat(beamSettings.SeparateChannelList)
                .Concat(beamSettings.ExclusionAreaList).Concat(beamSettings.CameraAreaList)
                .All(x => x.ViewLevel.Value <= newValue);
        }

        public int GetAngleOfSoundCollectionArea()
        {
            return CurrentPresetData.Value.AngleOfSoundCollectionArea.Value;
        }

        /// <summary>
        /// Forwards to the setup data, which sends the device position with the given identifier.
        /// </summary>
        public async Task RequestSendDevicePosition(int identifier)
        {
            await DeviceSetupData.Value.SendDevicePosition(identifier);
        }

        /// <summary>
        /// Same 100 mm margin as UpdateInstallationHeight: with the device at 2700 mm, a beam at
        /// 2600 mm passes and one at 2650 mm fails.
        /// </summary>
        public bool IsBeamHeightValid(ZALNENIXBeamAreaModel beam)
        {
            return beam.ViewLevel.Value <= GetDeviceHeightLength() - Length.FromMm(100);
        }

        /// <summary>
        /// Channel 1 is the dynamic channel and 2..6 are separate channels 1..5; any other number
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public ChannelColorType GetChannelColorType(int channelNumber)
        {
            var inputSetting = CurrentPresetData.Value.AudioInputSettings.Value;
            return channelNumber switch
            {
                1 => inputSetting.DynamicChannelSetting.Value.ChannelColor.Value,
                2 => inputSetting.SeparateChannel1Setting.Value.ChannelColor.Value,
                3 => inputSetting.SeparateChannel2Setting.Value.ChannelColor.Value,
                4 => inputSetting.SeparateChannel3Setting.Value.ChannelColor.Value,
                5 => inputSetting.SeparateChannel4Setting.Value.ChannelColor.Value,
                6 => inputSetting.SeparateChannel5Setting.Value.ChannelColor.Value,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Same channel mapping and exception as GetChannelColorType.
        /// </summary>
        public bool GetIncludeDynamicChannel(int channelNumber)
        {
            var inputSetting = CurrentPresetData.Value.AudioInputSettings.Value;
            return channelNumber switch
            {
                1 => inputSetting.DynamicChannelSetting.Value.IsIncludeInDynamicChannel.Value,
                2 => inputSetting.SeparateChannel1Setting.Value.IsIncludeInDynamicChannel.Value,
                3 => inputSetting.SeparateChannel2Setting.Value.IsIncludeInDynamicChannel.Value,
                4 => inputSetting.SeparateChannel3Setting.Value.IsIncludeInDynamicChannel.Value,
                5 => inputSetting.SeparateChannel4Setting.Value.IsIncludeInDynamicChannel.Value,
                6 => inputSetting.SeparateChannel5Setting.Value.IsIncludeInDynamicChannel.Value,
                _ => throw new ArgumentOutOfRangeException()
            };
        }
        #endregion

        /// <summary>
        /// Each call replaces the container that UnregisterWebSocketSender disposes, so calls must
        /// alternate with it. Skip(1) drops the value ReactivePropertySlim replays on subscribe, so
        /// registering never sends a mute command by itself. The hash of the IsDeviceMute object
        /// serves as a fixed identifier for these sends.
        /// </summary>
        public void RegisterWebSocketSender()
        {
            _webSocketNotifyDisposable = new CompositeDisposable();

            /*
             *  The notify which trigger a set command is defined here.
             *  In case of a notify defined in other part of this model, the registered action may cause fatal request loop.
             */
            IsDeviceMute.Skip(1).Subscribe(_ => { SendMuteSetting(IsDeviceMute.GetHashCode()); })
                .AddTo(_webSocketNotifyDisposable);
        }

        /// <summary>
        /// Disposing a CompositeDisposable again has no further effect, so repeated pauses are
        /// harmless until the next Register.
        /// </summary>
        public void UnregisterWebSocketSender()
        {
            _webSocketNotifyDisposable.Dispose();
        }

        /// <summary>
        /// Without a service, both overloads return an empty response object instead of calling the
        /// device.
        /// </summary>
        public async Task<HttpResponse<string>> SendLoginRequest(string uid, string pswd)
        {
            if (NetworkService.Value == null)
            {
                return new HttpResponse<string>();
            }
            return await NetworkService.Value.HttpLoginAsync(uid, pswd);
        }

        /// <summary>
        /// Logs in with the user ID and password held in SystemSettings.
        /// </summary>
        public async Task<HttpResponse<string>> SendLoginRequest()
        {
            if (NetworkService.Value == null)
            {
                return new HttpResponse<string>();
            }
            var userId = SystemSettings.Value.UserId.Value;
            var password = SystemSettings.Value.Password.Value;
            return await NetworkService.Value.HttpLoginAsync(userId, password);
        }

        #region Sync via Http (file export and import for project data)

        /// <summary>
        /// Import member from HTTP model.
        /// The HTTP model is assumed to be a clone of the same instance when it was exported to HTTP model.
        /// </summary>
        public void ImportFromHttp(HttpZALNENIXCurrentDataModel httpModel)
        {
            // Imports device current data with all three senders paused, so the writes below are
            // not sent back to the device. It then re-links the children and resumes the senders
            // in the same order.
            UnregisterWebSocketSender();
            CurrentPresetData.Value.UnregisterWebSocketSender();
            DeviceSetupData.Value.UnregisterWebSocketSender();

            var httpSystemSetting = httpModel.System.System;
            ImportSystemSetting(SystemSettings.Value, httpSystemSetting);

            var httpDevicePosition = httpModel.System.Room;
            var devicePosition = DeviceSetupData.Value;
            ImportDeviceSetupData(devicePosition, httpDevicePosition);
            // Colour is taken only when the device data carries one.
            if (httpModel.System.System.Color != null)
            {
                devicePosition.DeviceColorType.Value = (DeviceColorType)httpModel.System.System.Color.Value;
            }

            // Version and device mute come from the device. The IsDeviceMute change here is not
            // forwarded, because the sender is paused.
            Version.Value = httpModel.System.Version;
            IsDeviceMute.Value = httpModel.System.DeviceMute;

            CurrentPresetData.Value.ImportFromHttp(this, httpModel);

            void ImportSystemSetting(ZALNENIXSystemSettingsModel origin, SystemSetting http)
            {
                // Nullable device fields fall back to the app's current value, except
                // DeviceLinkGroup, which defaults to 1.
                origin.DeviceName.Value = http.Machinename ?? origin.DeviceName.Value;
                origin.DeviceId.Value = http.Deviceid ?? origin.DeviceId.Value;

                if (http.Sync != null)
                {
                    origin.CommandLinkPowerSettingsEnabled.Value =
                        http.Sync.Power ?? origin.CommandLinkPowerSettingsEnabled.Value;
                    origin.CommandLinkMuteSettingsEnabled.Value = http.Sync.Mute ??
                        origin.CommandLinkMuteSettingsEnabled
                            .Value;
                    origin.CommandLinkPresetSettingsEnabled.Value =
                        http.Sync.Preset ?? origin.CommandLinkPresetSettingsEnabled
                            .Value;
                    origin.DeviceLinkGroup.Value = http.Sync.Group ?? 1;
                }

                if (http.Dante != null)
                {
                    origin.DanteNetworkConfiguration.Value = (DanteConfiguration)http.Dante.Configuration;
                    origin.DanteLatency.Value = (DanteLatency)http.Dante.Latency;
                    origin.DanteIpAddressFetchMode.Value = (IpAddressFetchMode)http.Dante.Primary.Mode;
                    // Addresses that fail Misc.ParseIPAddress become IPAddress.None, which
                    // ExportToHttp turns back into an empty string.
                    origin.DanteIpAddress.Value =
                        Misc.ParseIPAddress(http.Dante.Primary.Ipaddress, out var tempDI) ? tempDI : IPAddress.None;
                    origin.DanteSubnetMask.Value = Misc.ParseIPAddress(http.Dante.Primary.Subnetmask, out var tempDS)
                        ? tempDS
                        : IPAddress.None;
                    origin.DanteDefaultGateway.Value =
                        Misc.ParseIPAddress(http.Dante.Primary.Gateway, out var tempDG) ? tempDG : IPAddress.None;
                }

                if (http.Network != null)
                {
                    origin.IpAddressFetchMode.Value = (IpAddressFetchMode)http.Network.Ipsetting.Mode;
                    origin.IpAddress.Value = Misc.ParseIPAddress(http.Network.Ipsetting.Ipaddress, out var tempI)
                        ? tempI
                        : IPAddress.None;
                    origin.SubnetMask.Value = Misc.ParseIPAddress(http.Network.Ipsetting.Subnetmask, out var tempS)
                        ? tempS
                        : IPAddress.None;
                    origin.DefaultGateway.Value = Misc.ParseIPAddress(http.Network.Ipsetting.Gateway, out var tempG)
                        ? tempG
                        : IPAddress.None;
                    origin.IsAllowDiscovery.Value = http.Network.Allowdiscovery;
                    var tempIpControlSetting = http.Network.Ipcontrolsetting;
                    origin.IpControlPortNumber.Value = tempIpControlSetting.Port;
                    origin.IsIpControlNotificationEnabled.Value = tempIpControlSetting.Notification;
                    origin.IsIpControlAudioNotificationEnabled.Value = tempIpControlSetting.Levelnotification;
                    origin.IsIpControlCameraNotificationEnabled.Value = tempIpControlSetting.Cameranotification;
                    origin.IpControlNotificationMultiCastAddress.Value =
                        Misc.ParseIPAddress(tempIpControlSetting.Notificationaddress, out var tempNMCA)
                            ? tempNMCA
                            : IPAddress.None;
                    origin.IpControlNotificationMultiCastPortNumber.Value = tempIpControlSetting.Notificationport;
                }

                origin.DSPModeSetting.Value = (DSPMode)http.DspMode;
                if (http.VLSystem != null)
                {
                    origin.VLOutputSetting.Value = (VoiceLiftOutputSelect)http.VLSystem.VLOutputSelect;
                }

                // The device numbers boot-up presets from 1 and the app from 0, so bank 1 becomes
                // index 0; ExportToHttp adds the 1 back.
                origin.BootUpPresetIndex.Value = http.Bootuppreset - 1;
                origin.IsPresetRecallLinkEnabled.Value = http.Lanrorio.Preset;
                origin.IsLoggingEnabled.Value = http.Logging.Enabled;
                origin.LogDestination.Value = (LogDestination)http.Logging.Destination;
                origin.Camera1Enable.Value = http.Camera1.IsEnable;
                origin.Camera1Protocol.Value = http.Camera1.Protocol;
                origin.Camera1IpAddress.Value = Misc.ParseIPAddress(http.Camera1.Ipaddress, out var tempIA1)
                    ? tempIA1
                    : IPAddress.None;
                origin.Camera2Enable.Value = http.Camera2.IsEnable;
                origin.Camera2Protocol.Value = http.Camera2.Protocol;
                origin.Camera2IpAddress.Value = Misc.ParseIPAddress(http.Camera2.Ipaddress, out var tempIA2)
                    ? tempIA2
                    : IPAddress.None;
                origin.Camera1PortNumber.Value = http.Camera1.Port;
                origin.Camera2PortNumber.Value = http.Camera2.Port;
                // Login settings are optional in the device data; when absent, the app keeps its
                // own.
                if (http.LoginSetting != null)
                {
                    origin.IsLoginEnabled.Value = http.LoginSetting.Enable ?? false;
                    origin.UserId.Value = http.LoginSetting.UserId;
                    origin.Password.Value = http.LoginSetting.Password;
                }
            }

            void ImportDeviceSetupData(ZALNENIX.ZALNENIXDeviceSetupDataModel origin, Room http)
            {
                // Location arrives in whole millimetres: X and Y form the centre and Z is the
                // installation height.
                origin.Center.Value = LengthPoint.FromMm(http.Location.X, http.Location.Y);
                origin.InstallationHeight.Value = Length.FromMm(http.Location.Z);
                origin.HorizontalAngle.Value = http.Rotate;
            }

            // Children are re-linked before the senders resume, so resumed subscriptions see
            // correct parents.
            SetupChildren();
            RegisterWebSocketSender();
            CurrentPresetData.Value.RegisterWebSocketSender();
            DeviceSetupData.Value.RegisterWebSocketSender();
        }

        /// <summary>
        /// Export member to HTTP model.
        /// </summary>
        public HttpZALNENIXCurrentDataModel ExportToHttp()
        {
            // Builds the HTTP model from system settings, setup data, the current preset and
            // camera pairs, then sets to null whole groups the user chose not to send.
            var httpModel = new HttpZALNENIXCurrentDataModel();

            var httpSystemSetting = httpModel.System.System;
            var systemSetting = SystemSettings.Value;
            ExportSystemSetting(systemSetting, httpSystemSetting);

            var httpDevicePosition = httpModel.System.Room;
            var devicePosition = DeviceSetupData.Value;
            ExportDeviceSetupData(devicePosition, httpDevicePosition);
            // DeviceColorType lives in the setup data but is exported into the system block.
            httpModel.System.System.Color = (int)devicePosition.DeviceColorType.Value;

            httpModel.System.Version = Version.Value;
            httpModel.System.DeviceMute = IsDeviceMute.Value;

            httpModel.System.Beam = CurrentPresetData.Value.ExportBeamSetting();
            httpModel.System.Input = CurrentPresetData.Value.ExportAudioInputData();
            httpModel.System.Output = CurrentPresetData.Value.ExportAudioOutputData();
            httpModel.System.Polar = CurrentPresetData.Value.ExportPolarBuffer();

            ExportCameraPairList(this, httpModel.System);
            var presetSystemData = CurrentPresetData.Value.PresetSystemModel.Value;
            var systemClass = httpModel.System;
            ExportPresetSystemData(presetSystemData, systemClass);

            // With general settings switched off, name, ID, colour, the four link settings and
            // both GPI ports are sent as null.
            if (!systemSetting.IsSendGeneralSettingsToDevice.Value)
            {
                httpSystemSetting.Machinename = null;
                httpSystemSetting.Deviceid = null;
                httpSystemSetting.Color = null;
                httpSystemSetting.Sync.Power = null;
                httpSystemSetting.Sync.Mute = null;
                httpSystemSetting.Sync.Preset = null;
                httpSystemSetting.Sync.Group = null;
                httpModel.System.Remote.Gpi1 = null;
                httpModel.System.Remote.Gpi2 = null;
            }

            // With network settings switched off, both the Dante and Network blocks are sent as
            // null.
            if (!systemSetting.IsSendNetworkSettingsToDevice.Value)
            {
                httpSystemSetting.Dante = null;
                httpSystemSetting.Network = null;
            }

            // The sound collection area angle goes into the room block after the other groups are
            // set.
            httpModel.System.Room.Angle = CurrentPresetData.Value.AngleOfSoundCollectionArea.Value;
            return httpModel;

            void ExportSystemSetting(ZALNENIXSystemSettingsModel origin, SystemSetting http)
            {
                http.Machinename = origin.DeviceName.Value;
                http.Deviceid = origin.DeviceId.Value;
                http.Sync.Power = origin.CommandLinkPowerSettingsEnabled.Value;
                http.Sync.Mute = origin.CommandLinkMuteSettingsEnabled.Value;
                http.Sync.Preset = origin.CommandLinkPresetSettingsEnabled.Value;
                http.Sync.Group = origin.DeviceLinkGroup.Value;
                http.Dante.Configuration = (int)origin.DanteNetworkConfiguration.Value;
                http.Dante.Latency = (int)origin.DanteLatency.Value;
                http.Dante.Primary.Mode = (int)origin.DanteIpAddressFetchMode.Value;
                // IPAddress.None is exported as an empty string, the reverse of the import that
                // maps unparseable text to None.
                http.Dante.Primary.Ipaddress = origin.DanteIpAddress.Value == IPAddress.None
                    ? ""
                    : origin.DanteIpAddress.Value.ToFormattedString();
                http.Dante.Primary.Subnetmask = origin.DanteSubnetMask.Value == IPAddress.None
                    ? ""
                    : origin.DanteSubnetMask.Value.ToFormattedString();
                http.Dante.Primary.Gateway = origin.DanteDefaultGateway.Value == IPAddress.None
                    ? ""
                    : origin.DanteDefaultGateway.Value.ToFormattedString();
                http.Network.Ipsetting.Mode = (int)origin.IpAddressFetchMode.Value;
                http.Network.Ipsetting.Ipaddress = origin.IpAddress.Value == IPAddress.None
                    ? ""
                    : origin.IpAddress.Value.ToFormattedString();
                http.Network.Ipsetting.Subnetmask = origin.SubnetMask.Value == IPAddress.None
                    ? ""
                    : origin.SubnetMask.Value.ToFormattedString();
                http.Network.Ipsetting.Gateway = origin.DefaultGateway.Value == IPAddress.None
                    ? ""
                    : origin.DefaultGateway.Value.ToFormattedString();
                http.Network.Allowdiscovery = origin.IsAllowDiscovery.Value;
                http.Network.Ipcontrolsetting.Port = origin.IpControlPortNumber.Value;
                http.Network.Ipcontrolsetting.Notification = origin.IsIpControlNotificationEnabled.Value;
                http.Network.Ipcontrolsetting.Levelnotification = origin.IsIpControlAudioNotificationEnabled.Value;
                http.Network.Ipcontrolsetting.Cameranotification = origin.IsIpControlCameraNotificationEnabled.Value;
                http.Network.Ipcontrolsetting.Notificationaddress =
                    origin.IpControlNotificationMultiCastAddress.Value.ToFormattedString();
                http.Network.Ipcontrolsetting.Notificationport = origin.IpControlNotificationMultiCastPortNumber.Value;
                http.DspMode = (int)origin.DSPModeSetting.Value;
                http.VLSystem.VLOutputSelect = (int)origin.VLOutputSetting.Value;
                // Back to the device's 1-based numbering: index 0 is exported as bank 1.
                http.Bootuppreset = origin.BootUpPresetIndex.Value + 1;
                http.Lanrorio.Preset = origin.IsPresetRecallLinkEnabled.Value;
                http.Logging.Enabled = origin.IsLoggingEnabled.Value;
                http.Logging.Destination = (int)origin.LogDestination.Value;
                http.Camera1.IsEnable = origin.Camera1Enable.Value;
                http.Camera1.Ipaddress = origin.Camera1IpAddress.Value.ToFormattedString();
                http.Camera1.Protocol = origin.Camera1Protocol.Value;
                http.Camera1.Port = origin.Camera1PortNumber.Value;
                http.Camera2.IsEnable = origin.Camera2Enable.Value;
                http.Camera2.Protocol = origin.Camera2Protocol.Value;
                http.Camera2.Ipaddress = origin.Camera2IpAddress.Value.ToFormattedString();
                http.Camera2.Port = origin.Camera2PortNumber.Value;
                http.LoginSetting = null; // It should not be included in projet json
            }

            void ExportDeviceSetupData(DigitalMicrophoneManager.Models.ZALNENIX.ZALNENIXDeviceSetupDataModel origin, Room http)
            {
                // Casting to int truncates toward zero, so 1234.9 mm is exported as 1234.
                http.Location.X = (int)origin.Center.Value.X.Mm;
                http.Location.Y = (int)origin.Center.Value.Y.Mm;
                http.Location.Z = (int)origin.InstallationHeight.Value.Mm;
                http.Rotate = origin.HorizontalAngle.Value;
            }

            void ExportPresetSystemData(ZALNENIXPresetSystemModel origin, DigitalMicrophoneManager.Models.Network.HttpCommandDataModel.SystemClass http)
            {
                http.DantePreset.Ch6OutputSource = origin.Ch6OutputSource.Value;
                http.Beam.BeamSensitivity = origin.BeamSensitivity.Value;
                http.Beam.IsAutoAttenuationEnabled = origin.IsAutoAttenuationEnabled.Value;
                http.Beam.AttenuationLevel = origin.AttenuationLevelDb.Value;
                http.Beam.AttenuationHoldTime = origin.AttenuationHoldTime.Value;
                http.Beam.RoomType = (int)origin.RoomType.Value;
                http.Led.Mute = (int)origin.LEDMuteColor.Value;
                http.Led.Unmute = (int)origin.LEDUnmuteColor.Value;
                http.Led.Power = (int)origin.LEDPowerSaveModeColor.Value;
                http.Led.Dimmer = origin.IsLEDDimmerEnabled.Value;
                http.Remote.Mute = origin.IsRemoteControlMuteEnabled.Value;
                http.Remote.Power = origin.IsRemoteControlPowerEnabled.Value;
                http.Remote.Preset = origin.IsRemoteControlPresetChangeEnabled.Value;
                http.Remote.Gpi1 = (int)origin.GpiPortSettingPort1.Value;
                http.Remote.Gpi2 = (int)origin.GpiPortSettingPort2.Value;
                http.Camera.Talk.TimeToPresetRecall = origin.TimeToRecallCameraPreset.Value;
                http.Camera.Silence.Enable = origin.IsSilenceSettingEnable.Value;
                http.Camera.Silence.Position = origin.DefaultCameraPosition.Value;
                http.Camera.Silence.TimeToGoBackHome = origin.TimeToGoBackHome.Value;
            }

            void ExportCameraPairList(ZALNENIXDeviceDataModel origin,
                DigitalMicrophoneManager.Models.Network.HttpCommandDataModel.SystemClass http)
            {
                // Rebuilt from scratch so that the exported list matches the current preset's
                // pairs exactly and in order.
                var cameraPresetList = http.Beam.CameraPresetList;
                cameraPresetList.Clear();
                foreach (var cameraPair in origin.CurrentPresetData.Value.CameraGroupPresetList)
                {
                    cameraPresetList.Add(new CameraPreset { Group = cameraPair.Group, Preset = cameraPair.Preset });
                }
            }
        }

        /// <summary>
        /// Send the system settings to the device via web socket.
        /// </summary>
        public virtual async Task SendSystemSettingsToWebSocket()
        {
            // Sends the whole system-settings block as one set command in every state except
            // Disconnected and Missing, including ConnectedOffline and PowerSaveMode, because it
            // calls SendSetCommand directly.
            if (ConnectionState.Value == DeviceConnectionState.Disconnected ||
                ConnectionState.Value == DeviceConnectionState.Missing)
            {
                return;
            }

            var setting = SystemSettings.Value;
            var devicePosition = DeviceSetupData.Value;
            var presetSystemData = CurrentPresetData.Value.PresetSystemModel.Value;

            // IP fields are left out (null) when the address is IPAddress.None or the mode is
            // Auto. The gateway differs: in Auto it is null, while manual mode with gateway None
            // sends an empty string. A null address object becomes 000.000.000.000.
            var commandParams = new SetDeviceDetailCommandParams
            {
                DeviceName = setting.DeviceName.Value,
                DeviceID = setting.DeviceId.Value,
                DeviceColor = (int)devicePosition.DeviceColorType.Value,
                OtherDeviceSyncSettings = new SetDeviceDetailCommandParams.OtherDeviceSyncSetting
                {
                    IsPowerSaveModeSync = setting.CommandLinkPowerSettingsEnabled.Value,
                    IsMuteSync = setting.CommandLinkMuteSettingsEnabled.Value,
                    IsPresetChangeSync = setting.CommandLinkPresetSettingsEnabled.Value,
                    LinkGroupNum = setting.DeviceLinkGroup.Value
                },
                IPSettings = new SetDeviceDetailCommandParams.IPSetting
                {
                    IPAddressFetchMode = setting.IpAddressFetchMode.Value,
                    IPAddress = IsIpSettingSkipped(setting.IpAddress.Value)
                        ? null
                        : setting.IpAddress.Value?.ToFormattedString() ?? "000.000.000.000",
                    SubnetMask = IsIpSettingSkipped(setting.SubnetMask.Value)
                        ? null
                        : setting.SubnetMask.Value?.ToFormattedString() ?? "000.000.000.000",
                    DefaultGateway = IsIpSettingSkipped(setting.DefaultGateway.Value)
                        ? (setting.IpAddressFetchMode.Value == IpAddressFetchMode.Auto ? null : "")
                        : setting.DefaultGateway.Value?.ToFormattedString() ?? "000.000.000.000"
                },
                IsAllowDiscovery = setting.IsAllowDiscovery.Value,
                IPControlSettings = new SetDeviceDetailCommandParams.IPControlSetting
                {
                    Port = setting.IpControlPortNumber.Value,
                    IsNotificationEnabled = setting.IsIpControlNotificationEnabled.Value,
                    IsAudioNotificationEnabled = setting.IsIpControlAudioNotificationEnabled.Value,
                    IsCameraNotificationEnabled = setting.IsIpControlCameraNotificationEnabled.Value,
                    NotificationAddress =
                        setting.IpControlNotificationMultiCastAddress.Value?.ToFormattedString() ?? "000.000.000.000",
                    NotificationPort = setting.IpControlNotificationMultiCastPortNumber.Value
                },
                BeamSensitivity = (int)presetSystemData.BeamSensitivity.Value,
                DspModeSetting = (int)setting.DSPModeSetting.Value,
                VoiceliftSetting = new SetDeviceDetailCommandParams.VoiceLiftSystem
                {
                    DspModeSetting = (int)setting.DSPModeSetting.Value,
                    VLOutputSetting = (int)setting.VLOutputSetting.Value
                },
                IsAutoAttenuationEnabled = presetSystemData.IsAutoAttenuationEnabled.Value,
                AttenuationLevel = presetSystemData.AttenuationLevelDb.Value,
                AttenuationHoldTime = presetSystemData.AttenuationHoldTime.Value,
                RoomType = (int)presetSystemData.RoomType.Value,
                GPIPortSettings = new SetDeviceDetailCommandParams.GPIPortSetting
                {
                    Port1Setting = (int)presetSystemData.GpiPortSettingPort1.Value,
                    Port2Setting = (int)presetSystemData.GpiPortSettingPort2.Value
                },
                LEDSettings = new SetDeviceDetailCommandParams.LEDSetting
                {
                    IsDimmerEnabled = presetSystemData.IsLEDDimmerEnabled.Value,
                    PowerSaveModeColor = (int)presetSystemData.LEDPowerSaveModeColor.Value,
                    MuteColor = (int)presetSystemData.LEDMuteColor.Value,
                    UnmuteColor = (int)presetSystemData.LEDUnmuteColor.Value
                },
                RemoteControlSettings = new SetDeviceDetailCommandParams.RemoteControlSetting
                {
                    IsPowerSaveModeEnabled = presetSystemData.IsRemoteControlPowerEnabled.Value,
                    IsMuteEnabled = presetSystemData.IsRemoteControlMuteEnabled.Value,
                    IsPresetChangeEnabled = presetSystemData.IsRemoteControlPresetChangeEnabled.Value
                },
                LogSettings = new SetDeviceDetailCommandParams.LogSetting
                {
                    IsEnabled = setting.IsLoggingEnabled.Value,
                    Destination = setting.LogDestination.Value
                },
                BootUpPresetNumber = setting.BootUpPresetIndex.Value + 1,
                IsPresetRecallLinkEnabled = setting.IsPresetRecallLinkEnabled.Value,
                Tx6SignalSource = (int)presetSystemData.Ch6OutputSource.Value,
                CameraSettings = new SetDeviceDetailCommandParams.CameraSetting
                {
                    Camera1 = new SetDeviceDetailCommandParams.Camera
                    {
                        IsEnable = setting.Camera1Enable.Value,
                        Protocol = setting.Camera1Protocol.Value,
                        IpAddress = setting.Camera1IpAddress.Value.ToFormattedString() ?? "000.000.000.000",
                        Port = setting.Camera1PortNumber.Value
                    },
                    Camera2 = new SetDeviceDetailCommandParams.Camera
                    {
                        IsEnable = setting.Camera2Enable.Value,
                        Protocol = setting.Camera2Protocol.Value,
                        IpAddress = setting.Camera2IpAddress.Value.ToFormattedString() ?? "000.000.000.000",
                        Port = setting.Camera2PortNumber.Value
                    },
                    TalkSettings = new SetDeviceDetailCommandParams.TalkSetting
                    {
                        TimeToPresetRecall = presetSystemData.TimeToRecallCameraPreset.Value
                    },
                    SilenceSettings = new SetDeviceDetailCommandParams.SilenceSetting
                    {
                        Enable = presetSystemData.IsSilenceSettingEnable.Value,
                        Position = presetSystemData.DefaultCameraPosition.Value,
                        TimeToGoBackHome = presetSystemData.TimeToGoBackHome.Value
                    }
                },
                UserAccessSettings = new SetDeviceDetailCommandParams.UserAccessSetting
                {
                    IsLoginEnabled = setting.IsLoginEnabled.Value,
                    UserId = setting.UserId.Value,
                    Password = setting.Password.Value
                },
                DanteSettings = new SetDeviceDetailCommandParams.DanteSetting
                {
                    DanteConfiguration = (int)setting.DanteNetworkConfiguration.Value,
                    DanteLatency = (int)setting.DanteLatency.Value,
                    IPAddressSettings = new SetDeviceDetailCommandParams.IPSetting
                    {
                        IPAddressFetchMode = setting.DanteIpAddressFetchMode.Value,
                        IPAddress = IsDanteIpSettingSkipped(setting.DanteIpAddress.Value)
                            ? null
                            : setting.DanteIpAddress.Value?.ToFormattedString() ?? "000.000.000.000",
                        SubnetMask = IsDanteIpSettingSkipped(setting.DanteSubnetMask.Value)
                            ? null
                            : setting.DanteSubnetMask.Value?.ToFormattedString() ?? "000.000.000.000",
                        DefaultGateway = IsDanteIpSettingSkipped(setting.DanteDefaultGateway.Value)
                            ? (setting.DanteIpAddressFetchMode.Value == IpAddressFetchMode.Auto ? null : "")
                            : setting.DanteDefaultGateway.Value?.ToFormattedString() ?? "000.000.000.000"
                    }
                }
            };

            await SendSetCommand(commandParams, 0);

            // Both helpers read the fetch mode from the captured setting, so the result depends on
            // the mode as well as on the address.
            bool IsIpSettingSkipped(IPAddress ipAddress)
            {
                return ipAddress == IPAddress.None || setting.IpAddressFetchMode.Value == IpAddressFetchMode.Auto;
            }

            bool IsDanteIpSettingSkipped(IPAddress ipAddress)
            {
                return ipAddress == IPAddress.None || setting.DanteIpAddressFetchMode.Value == IpAddressFetchMode.Auto;
            }
        }

        /// <summary>
        /// Import device settings data from specified file.
        /// </summary>
        /// <returns> imported file path, or null on failure </returns>
        public string ImportFromFile()
        {
            // Replaces this device's data from a JSON file picked by the user, returning the path,
            // or null on cancel or invalid data. The file must carry the ZALNENIXDevice identifier
            // and pass the model-type check before anything changes.
            string path = DmmFile.ShowOpenFileDialog(string.Join('|', "ZALNENIX Data Files(*.json)", "*.json"));
            if (path == null)
            {
                return path;
            }

            // read data file
            string json = "";
            // The whole file is read at once; a read error propagates to the caller.
            using (var sr = new StreamReader(path))
            {
                json = sr.ReadToEnd();
            }

            if (string.IsNullOrEmpty(json))
            {
                DmmMessageDialog.Show(DmmDialogMessage.InvalidDataError);
                return null;
            }

            if (!json.HasIdentifier("ZALNENIXDevice"))
            {
                DmmMessageDialog.Show(DmmDialogMessage.InvalidDataError);
                return null;
            }

            if (json.ExistsModelTypeError(this))
            {
                DmmMessageDialog.Show(DmmDialogMessage.InvalidDataError);
                return null;
            }

            // A throwaway model is populated first only to read the imported installation height,
            // so the room can be raised before this model changes.
            var importModel = new ZALNENIXDeviceDataModel();

            JsonConvert.PopulateObject(json, importModel, Serialize.CustomConvertSetting.Setting);

            // Make sure the room height is enough for the imported installation height
            var roomHeight = importModel.DeviceSetupData.Value.InstallationHeight.Value;
            this.GetParent<ProjectDataModel>()?.CeilRoomHeight(roomHeight);

            // Both flags are decided from the file before population. When one is false, the
            // backed-up values below replace the imported ones for that group.
            var needsToSendGeneralSettings = json.NeedsSendGeneralSettings(this);
            var needsToSendNetworkSettings = json.NeedsSendNetworkSettings(this);

            // backup sync settings values.
            var deviceNameVal = SystemSettings.Value.DeviceName;
            // The backups hold the property objects themselves, and the restores below reassign
            // those objects after population.
            var deviceIdVal = SystemSettings.Value.DeviceId;
            var deviceColor = DeviceSetupData.Value.DeviceColorType;
            var dSPModeSettingVal = SystemSettings.Value.DSPModeSetting;
            var commandLinkPresetSettingsVal = SystemSettings.Value.CommandLinkPresetSettingsEnabled;
            var commandLinkMuteSettingsVal = SystemSettings.Value.CommandLinkMuteSettingsEnabled;
            var commandLinkPowerSettingsVal = SystemSettings.Value.CommandLinkPowerSettingsEnabled;
            var deviceLinkGroupVal = SystemSettings.Value.DeviceLinkGroup;
            var gPIPortPort1Val = CurrentPresetData.Value.PresetSystemModel.Value.GpiPortSettingPort1;
            var gPIPortPort2Val = CurrentPresetData.Value.PresetSystemModel.Value.GpiPortSettingPort2;
            var danteNetworkConfigurationVal = SystemSettings.Value.DanteNetworkConfiguration;
            var danteLatencyVal = SystemSettings.Value.DanteLatency;
            var danteIpAddressFetchModeVal = SystemSettings.Value.DanteIpAddressFetchMode;
            var danteIpAddressVal = SystemSettings.Value.DanteIpAddress;
            var danteSubnetMaskVal = SystemSettings.Value.DanteSubnetMask;
            var danteDefaultGatewayVal = SystemSettings.Value.DanteDefaultGateway;
            var ipAddressFetchModeVal = SystemSettings.Value.IpAddressFetchMode;
            var ipAddressVal = SystemSettings.Value.IpAddress;
            var subnetMaskVal = SystemSettings.Value.SubnetMask;
            var defaultGatewayVal = SystemSettings.Value.DefaultGateway;
            var isAllowDiscoveryVal = SystemSettings.Value.IsAllowDiscovery;
            var ipControlPortNumberVal = SystemSettings.Value.IpControlPortNumber;
            var isIpControlNotificationEnabledVal = SystemSettings.Value.IsIpControlNotificationEnabled;
            var isIpControlAudioNotificationEnabled = SystemSettings.Value.IsIpControlAudioNotificationEnabled;
            var isIpControlCameraNotificationEnabled = SystemSettings.Value.IsIpControlCameraNotificationEnabled;
            var ipControlNotificationMultiCastAddressVal =
                SystemSettings.Value.IpControlNotificationMultiCastAddress;
            var ipControlNotificationMultiCastPortNumberVal =
                SystemSettings.Value.IpControlNotificationMultiCastPortNumber;
            // Populates this model in place with the project serializer settings, overwriting each
            // serialized member that the file contains.
            Newtonsoft.Json.JsonConvert.PopulateObject(json, this, DigitalMicrophoneManager.Models.Serialize.CustomConvertSetting.Setting);

            // Both IP groups and their fetch modes are restored whatever the flags say, so these
            // eight values are never taken from the file.
            SystemSettings.Value.DanteIpAddressFetchMode = danteIpAddressFetchModeVal;
            SystemSettings.Value.DanteIpAddress = danteIpAddressVal;
            SystemSettings.Value.DanteSubnetMask = danteSubnetMaskVal;
            SystemSettings.Value.DanteDefaultGateway = danteDefaultGatewayVal;
            SystemSettings.Value.IpAddressFetchMode = ipAddressFetchModeVal;
            SystemSettings.Value.IpAddress = ipAddressVal;
            SystemSettings.Value.SubnetMask = subnetMaskVal;
            SystemSettings.Value.DefaultGateway = defaultGatewayVal;

            // Inherit settings.
            if (!needsToSendGeneralSettings)
            {
                // These general values are taken back only when the file does not ask to send
                // general settings.
                SystemSettings.Value.DeviceName = deviceNameVal;
                SystemSettings.Value.DeviceId = deviceIdVal;
                DeviceSetupData.Value.DeviceColorType = deviceColor;
                SystemSettings.Value.CommandLinkPresetSettingsEnabled = commandLinkPresetSettingsVal;
                SystemSettings.Value.CommandLinkMuteSettingsEnabled = commandLinkMuteSettingsVal;
                SystemSettings.Value.CommandLinkPowerSettingsEnabled = commandLinkPowerSettingsVal;
                SystemSettings.Value.DeviceLinkGroup = deviceLinkGroupVal;
                CurrentPresetData.Value.PresetSystemModel.Value.GpiPortSettingPort1 = gPIPortPort1Val;
                CurrentPresetData.Value.PresetSystemModel.Value.GpiPortSettingPort2 = gPIPortPort2Val;
            }


            if (!needsToSendNetworkSettings)
            {
                // The network group is handled the same way when the file does not ask to send
                // network settings.
                SystemSettings.Value.DanteNetworkConfiguration = danteNetworkConfigurationVal;
                SystemSettings.Value.DanteLatency = danteLatencyVal;
                SystemSettings.Value.IsAllowDiscovery = isAllowDiscoveryVal;
                SystemSettings.Value.IpControlPortNumber = ipControlPortNumberVal;
                SystemSettings.Value.IsIpControlNotificationEnabled = isIpControlNotificationEnabledVal;
                SystemSettings.Value.IsIpControlAudioNotificationEnabled = isIpControlAudioNotificationEnabled;
                SystemSettings.Value.IsIpControlCameraNotificationEnabled = isIpControlCameraNotificationEnabled;
                SystemSettings.Value.IpControlNotificationMultiCastAddress =
                    ipControlNotificationMultiCastAddressVal;
                SystemSettings.Value.IpControlNotificationMultiCastPortNumber =
                    ipControlNotificationMultiCastPortNumberVal;
            }

            // Re-links children after population, recalculates the beam level bound from the
            // imported height, then refreshes the views and selection.
            SetupChildren();
            UpdateInstallationHeight(DeviceSetupData.Value.InstallationHeight.Value);

            EditorStateModel.Instance?.IncreaseViewRefreshCounter();
            DmmAudioChColorRefreshEvent.Publish(this);
            EditorStateModel.Instance?.UpdateDeviceSelection(this, null);
            return path;
        }

        /// <summary>
        /// Export device settings data to specified file.
        /// </summary>
        /// <returns> exported file path, or null when canceled </returns>
        public string ExportToFile(string path = null)
        {
            // Writes this device's data as JSON, by default through a save dialog, and returns the
            // path, or null on cancel.
            string defaultFileName = @"ZALNENIX1061_DeviceData";

            string filter = string.Join('|', "ZALNENIX Data Files(*.json)", "*.json");
            string newPath = path ?? DmmFile.ShowSaveFileDialog(filter, defaultFileName);


            if (newPath == null)
            {
                return null;
            }

            //backup macaddress variable
            var macAddressVar = SystemSettings.Value.MacAddress.Value;
            var ipAddress = SystemSettings.Value.IpAddress.Value;
            var subnetMask = SystemSettings.Value.SubnetMask.Value;
            var defaultGateway = SystemSettings.Value.DefaultGateway.Value;
            var danteIpAddress = SystemSettings.Value.DanteIpAddress.Value;
            var danteSubnetMask = SystemSettings.Value.DanteSubnetMask.Value;
            var danteDefaultGateway = SystemSettings.Value.DanteDefaultGateway.Value;

            // The MAC and all six IP addresses are blanked for serialization and restored in the
            // finally block even if writing fails, so the file carries none of them.
            SystemSettings.Value.MacAddress.Value = null;
            SystemSettings.Value.IpAddress.Value = IPAddress.None;
            SystemSettings.Value.SubnetMask.Value = IPAddress.None;
            SystemSettings.Value.DefaultGateway.Value = IPAddress.None;
            SystemSettings.Value.DanteIpAddress.Value = IPAddress.None;
            SystemSettings.Value.DanteSubnetMask.Value = IPAddress.None;
            SystemSettings.Value.DanteDefaultGateway.Value = IPAddress.None;
            try
            {
                // Uses the same custom settings as ImportFromFile, so the file can be read back.
                var json = JsonConvert.SerializeObject(this, Formatting.None, Serialize.CustomConvertSetting.Setting);

                // Do not export login settings from file.
                JObject jsonContent = JObject.Parse(json);
                // Login fields are stripped only when the SystemSettings key holds a JSON object.
                if (jsonContent["SystemSettings"] is JObject jobj)
                {
                    jobj.Remove("IsLoginEnabled");
                    jobj.Remove("UserId");
                    jobj.Remove("Password");
                    json = jsonContent.ToString(Formatting.None, Array.Empty<JsonConverter>());
                }

                File.WriteAllText(newPath, json);
            }
            finally
            {
                //reset mac address variables
                SystemSettings.Value.MacAddress.Value = macAddressVar;
                SystemSettings.Value.IpAddress.Value = ipAddress;
                SystemSettings.Value.SubnetMask.Value = subnetMask;
                SystemSettings.Value.DefaultGateway.Value = defaultGateway;
                SystemSettings.Value.DanteIpAddress.Value = danteIpAddress;
                SystemSettings.Value.DanteSubnetMask.Value = danteSubnetMask;
                SystemSettings.Value.DanteDefaultGateway.Value = danteDefaultGateway;
            }

            return newPath;
        }

        #endregion

        /// <summary>
        /// Releases the base subscriptions, then the WebSocket sender container.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            _webSocketNotifyDisposable.Dispose();
        }

        #region Helper Functions
        /// <summary>
        /// Empty or null text writes IPAddress.None; text that Misc.ParseIPAddress rejects leaves
        /// the property unchanged.
        /// </summary>
        internal static void ParseAndSetIpAddress(IReactiveProperty<IPAddress> targetProperty, string ipAddressString)
        {
            if (string.IsNullOrEmpty(ipAddressString))
            {
                targetProperty.Value = IPAddress.None;
                return;
            }

            if (Misc.ParseIPAddress(ipAddressString, out var parsedIPAddress))
            {
                targetProperty.Value = parsedIPAddress;
            }
        }

        /// <summary>
        /// Copies a device EQ block into an existing EQ model: the enable flag, the mode, the easy
        /// settings, and all four expert bands with filter type, frequency, gain and Q indices.
        /// </summary>
        internal static void ParseEQSettings(EQSettings param, ATNDEQSettingsModel data)
        {
            data.IsEnabled.Value = param.IsEnabled;
            data.CurrentEQMode.Value = param.EQMode;
            data.EasySetting.Value.EQType.Value = param.EasyModeSetting.EQEasyType;
            data.EasySetting.Value.EQTone.Value = param.EasyModeSetting.Tone;
            var eqSetting = data.ExpertSetting.Value;
            eqSetting.PresetName.Value = param.ExpertModeSetting.Name;
            eqSetting.Band1.Value.FilterType.Value = param.ExpertModeSetting.Band1Settings.FilterType;
            eqSetting.Band1.Value.FrequencyIndex.Value = param.ExpertModeSetting.Band1Settings.Frequency;
            eqSetting.Band1.Value.GainIndex.Value = param.ExpertModeSetting.Band1Settings.Gain;
            eqSetting.Band1.Value.QValueIndex.Value = param.ExpertModeSetting.Band1Settings.QValue;
            eqSetting.Band2.Value.FilterType.Value = param.ExpertModeSetting.Band2Settings.FilterType;
            eqSetting.Band2.Value.FrequencyIndex.Value = param.ExpertModeSetting.Band2Settings.Frequency;
            eqSetting.Band2.Value.GainIndex.Value = param.ExpertModeSetting.Band2Settings.Gain;
            eqSetting.Band2.Value.QValueIndex.Value = param.ExpertModeSetting.Band2Settings.QValue;
            eqSetting.Band3.Value.FilterType.Value = param.ExpertModeSetting.Band3Settings.FilterType;
            eqSetting.Band3.Value.FrequencyIndex.Value = param.ExpertModeSetting.Band3Settings.Frequency;
            eqSetting.Band3.Value.GainIndex.Value = param.ExpertModeSetting.Band3Settings.Gain;
            eqSetting.Band3.Value.QValueIndex.Value = param.ExpertModeSetting.Band3Settings.QValue;
            eqSetting.Band4.Value.FilterType.Value = param.ExpertModeSetting.Band4Settings.FilterType;
            eqSetting.Band4.Value.FrequencyIndex.Value = param.ExpertModeSetting.Band4Settings.Frequency;
            eqSetting.Band4.Value.GainIndex.Value = param.ExpertModeSetting.Band4Settings.Gain;
            eqSetting.Band4.Value.QValueIndex.Value = param.ExpertModeSetting.Band4Settings.QValue;
        }
        #endregion
    }
}

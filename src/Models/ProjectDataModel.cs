/*
 * Holds one project's data: its name, up to twenty ZALNENIX devices, the EQ and beam libraries and
 * a room model, with a saved project stored as a zip holding Project.json plus the room image. The
 * constructor wires reactive subscriptions that raise the dirty flag on name or device-list
 * changes, and that save and restore per-device mute states when the global mute toggles. Add and
 * remove methods keep each device's CurrentIndex equal to its list position and clear or move the
 * editor selection, and the add and remove-by-instance paths also publish the device-state event
 * and take an undo snapshot. Loading fills this same instance from JSON, calls SetupChildren to
 * relink parents and then lets each device set itself up.
 */
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.Models.ZALNENIX;
using DigitalMicrophoneManager.Models.Network;
using DigitalMicrophoneManager.Models.Serialize;
using DigitalMicrophoneManager.Models.Undo;
using DigitalMicrophoneManager.Resources;
using DigitalMicrophoneManager.Views;
using Newtonsoft.Json;
using Prism.Ioc;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace DigitalMicrophoneManager.Models
{
    public class ProjectDataModel : DmmModel, Interfaces.IDirtyFlag
    {
        DeviceFindService _deviceFindService;
        ApplicationDataModel _applicationDataModel;
        /// <summary>
        /// Cap on the device list, checked by AddZALNENIXDevice and mirrored in IsDeviceListMax.
        /// </summary>
        readonly int ZALNENIXDataListLengthMax = 20;
        const string DefaultProjectName = "";

        /// <summary>
        /// Name of the zip entry holding the serialized project; saving and loading must agree on
        /// it.
        /// </summary>
        readonly string JsonFileName = "Project.json";
        /// <summary>
        /// Resolves the model from the Prism container on every access, so which object is returned
        /// depends on how the type is registered.
        /// </summary>
        public static ProjectDataModel Instance => ContainerLocator.Container.Resolve<ProjectDataModel>();


        [JsonConverter(typeof(ReactivePropertyConverter<string>))]
        public ReactivePropertySlim<string> ProjectName { get; } = new ReactivePropertySlim<string>(DefaultProjectName);
        [JsonConverter(typeof(ReactiveCollectionConverter<ZALNENIXDeviceDataModel>))]
        public ReactiveCollection<ZALNENIXDeviceDataModel> ZALNENIXDataList { get; } = new();
        [JsonConverter(typeof(ReactivePropertyConverter<EQLibraryModel>))]
        public ReactivePropertySlim<EQLibraryModel> EQLibraryModel { get; } = new ReactivePropertySlim<EQLibraryModel>(new EQLibraryModel());
        [JsonConverter(typeof(ReactivePropertyConverter<BeamLibraryModel>))]
        public ReactivePropertySlim<BeamLibraryModel> BeamLibraryModel { get; } = new ReactivePropertySlim<BeamLibraryModel>(new BeamLibraryModel());
        /// <summary>
        /// Created in the constructor rather than inline because its initial value needs Parent set
        /// to this, which a property initializer cannot reference.
        /// </summary>
        [JsonConverter(typeof(ReactivePropertyConverter<RoomDataModel>))]

        public ReactivePropertySlim<RoomDataModel> RoomDataModel { get; }
        /// <summary>
        /// Excluded from the project file; the mute snapshot it restores from lives only in the
        /// constructor's closure.
        /// </summary>
        [JsonIgnore]
        public ReactivePropertySlim<bool> IsAllMute { get; } = new ReactivePropertySlim<bool>(false);

        [JsonIgnore]
        public ReactivePropertySlim<bool> IsDirty { get; } = new ReactivePropertySlim<bool>(false);

        [JsonIgnore]
        public ReadOnlyReactivePropertySlim<bool> IsDeviceListMax { get; }

        public ProjectDataModel(DeviceFindService deviceFindService, ApplicationDataModel applicationDataModel)
        {
            _deviceFindService = deviceFindService;
            _applicationDataModel = applicationDataModel;
            // Recomputed on each collection change, so it reads true exactly when Count equals 20.
            IsDeviceListMax = ZALNENIXDataList.CollectionChangedAsObservable().Select(_ => ZALNENIXDataList.Count == ZALNENIXDataListLengthMax).ToReadOnlyReactivePropertySlim().AddTo(Disposable);
            RoomDataModel = new(new RoomDataModel() { Parent = this});
            var editorStateModel = EditorStateModel.Instance;
            if (editorStateModel != null)
            {
                editorStateModel.CurrentProject.Value = this;
            }

            // A ReactivePropertySlim pushes its current value on Subscribe, so this handler also
            // fires once during construction.
            ProjectName.Subscribe(_ => UpdateDirtyFlag(true)).AddTo(Disposable);
            ZALNENIXDataList.CollectionChangedAsObservable().Subscribe(_ => UpdateDirtyFlag(true)).AddTo(Disposable);

            // Captured by the mute handler below; it holds each device's own mute state, keyed by
            // DeviceGuid, from the moment global mute was switched on.
            Dictionary<Guid, bool> muteStateDict = new();
            IsAllMute.Subscribe((isMute) =>
            {
                if (isMute)
                {
                    // ToDictionary throws if two devices share a DeviceGuid, so device GUIDs must
                    // be unique here.
                    muteStateDict = ZALNENIXDataList.ToDictionary(d => d.DeviceGuid, d => d.IsDeviceMute.Value);
                    foreach (var item in ZALNENIXDataList)
                    {
                        item.IsDeviceMute.Value = true;
                    }
                }
                else
                {
                    foreach (var item in ZALNENIXDataList)
                    {
                        // Devices absent from the snapshot, such as one added while muted, end up
                        // unmuted; e.g. A muted and B unmuted before, then mute on and off,
                        // restores A true and B false.
                        item.IsDeviceMute.Value = muteStateDict.ContainsKey(item.DeviceGuid) && muteStateDict[item.DeviceGuid];
                    }
                }
            }).AddTo(Disposable);

            IsDirty.Subscribe(x =>
            {
            }).AddTo(Disposable);
        }

        /// <summary>
        /// Adds a device at the given position and height; when the list already holds 20 devices
        /// the call returns without adding anything or reporting it.
        /// </summary>
        public async Task AddZALNENIXDevice(DeviceModelType deviceModel, Point centerMm, double heightMm, Models.Network.IATNDDeviceNetworkService? networkService = null)
        {
            if (ZALNENIXDataList.Count == ZALNENIXDataListLengthMax)
            {
                return;
            }

            // With two devices already listed, a new ZALNENIX1061LK gets the name
            // "ZALNENIX1061LK(3)" and CurrentIndex 2, matching the slot it takes on Add.
            ZALNENIXDeviceDataModel newZALNENIXDevice = new ZALNENIXDeviceDataModel()
            {
                ModelName = { Value = deviceModel.ToString() },
                ModelType = { Value = deviceModel },
                DeviceSetupData = { Value = { Center = { Value = LengthPoint.FromMm(centerMm.X, centerMm.Y) }, InstallationHeight = { Value = Length.FromMm(heightMm) } } }, 
                SystemSettings = {Value = {DeviceName = { Value = $"{deviceModel}({ZALNENIXDataList.Count + 1})" } } }, 
                CurrentIndex = { Value = ZALNENIXDataList.Count },
                Parent = this
            };
            if (networkService != null)
            {
                // A failed connection still adds the device, but marked Missing instead of
                // discarded.
                if (!await newZALNENIXDevice.ConnectDevice(networkService, DataSyncDirection.DeviceToApp))
                {
                    newZALNENIXDevice.ConnectionState.Value = DeviceConnectionState.Missing;
                }
                // The global mute is applied only in the networked branch; an offline device keeps
                // its default mute state.
                if (IsAllMute.Value)
                {
                    newZALNENIXDevice.IsDeviceMute.Value = true;
                }
            }
            ZALNENIXDataList.Add(newZALNENIXDevice);
            EditorStateModel.Instance?.UpdateDeviceSelection(newZALNENIXDevice);
            DmmDeviceStateChangedEvent.Publish();
            // The snapshot is taken after the add, selection and event so the undo state includes
            // the new device.
            UndoManager.Instance?.TakeSnapshot();

        }

        public async Task AddZALNENIXDeviceToScreenCenter(DeviceModelType deviceModel, Models.Network.IATNDDeviceNetworkService? networkService = null)
        {
            var roomDataModel = RoomDataModel.Value;
            var editorStateModel = EditorStateModel.Instance;
            // Without an editor state the device lands at the origin.
            var centerPoint = editorStateModel is not null ? editorStateModel.CalcScreenCenterPoint() : LengthPoint.FromMm(0, 0);
            var positionX = centerPoint.X;
            var positionY = centerPoint.Y;
            // New devices start at the room's full vertical height, i.e. ceiling mounted.
            var roomHeight = roomDataModel.RoomVerticalHeight.Value;
            await AddZALNENIXDevice(deviceModel, new Point(positionX.Mm, positionY.Mm), roomHeight.Mm, networkService);
        }

        /// <summary>
        /// Does nothing when no device is selected or the editor state is unavailable.
        /// </summary>
        public async Task RemoveSelectedZALNENIXDevice()
        {
            var item = EditorStateModel.Instance?.CurrentSelectedDevice.Value;
            if(item == null)
            {
                return;
            }
            await RemoveZALNENIXDevice(item);
            return;
        }

        public async Task RemoveZALNENIXDevice(ZALNENIXDeviceDataModel device)
        {
            ZALNENIXDataList.Remove(device);
            // Renumbers the remaining devices; removing index 1 of three turns the old index 2
            // into 1.
            ZALNENIXDataList.Select((x, i) => (x, i)).ForEach(m => 
            { 
                m.x.CurrentIndex.Value = m.i;
            });
            // The selection is cleared before the awaited disconnect so the editor never points at
            // a device being torn down.
            EditorStateModel.Instance?.UpdateDeviceSelection(null);

            await device.DisconnectDevice();
            device.Dispose();

            DmmDeviceStateChangedEvent.Publish();
            UndoManager.Instance?.TakeSnapshot();
            return;
        }

        /// <summary>
        /// Out-of-range indexes are ignored. Unlike RemoveZALNENIXDevice, it disposes the device
        /// without awaiting a disconnect and neither publishes the state event nor takes an undo
        /// snapshot.
        /// </summary>
        public void RemoveZALNENIXDeviceAt(int index)
        {
            if(index < 0 || ZALNENIXDataList.Count <= index)
            {
                return;
            }
            ZALNENIXDataList[index].Dispose();
            ZALNENIXDataList.RemoveAt(index);

            ZALNENIXDataList.Select((x, i) => (x, i)).ForEach(m =>
            {
                m.x.CurrentIndex.Value = m.i;
            });
            EditorStateModel.Instance?.UpdateDeviceSelection(null);
            return;
        }

        /// <summary>
        /// Connects devices one after another; a device that fails stays in the list marked
        /// Missing.
        /// </summary>
        public async Task ReconnectAllDevice()
        {
            bool compatibilityWarningFlag = false;
            foreach (var device in ZALNENIXDataList)
            {
                var connectResult = await device.ConnectDeviceAfterLoadProject(compatibilityWarningFlag);
                if (!connectResult.success)
                {
                    device.ConnectionState.Value = DeviceConnectionState.Missing;
                }
                // Once any device reports showCompatibilityWarning, every later device is called
                // with true; e.g. devices A, B, C with B reporting it pass false, false, true.
                compatibilityWarningFlag = compatibilityWarningFlag || connectResult.showCompatibilityWarning;
            }
        }

        public void ClearAllPositionMarkers()
        {
            foreach (var item in ZALNENIXDataList)
            {
                item.PositionMarkers.Value.Markers.Clear();
            }

            // The shared marker provider is reset after the per-device marker lists are emptied.
            ContainerLocator.Container.Resolve<MarkerPositionProvider>().Reset();
        }

        public Length GetRoomHeight()
        {
            return RoomDataModel.Value.RoomVerticalHeight.Value;
        }

        /// <summary>
        /// Only ever raises the room height: with a 2600 mm room, 3000 mm shows the message and
        /// sets 3000 mm, while 2000 mm changes nothing.
        /// </summary>
        public void CeilRoomHeight(Length newHeight)
        {
            if (RoomDataModel.Value.RoomVerticalHeight.Value < newHeight)
            {
                var result = DmmMessageDialog.Show(DmmDialogMessage.ChangeRoomHeightMessage);
                RoomDataModel.Value.RoomVerticalHeight.Value = newHeight;
            }
        }

        public Length GetHighestDeviceHeight()
        {
            // An empty list yields 0 mm instead of letting Max throw on an empty sequence.
            if(ZALNENIXDataList.Count <= 0)
            {
                return Length.FromMm(0);
            }
            return ZALNENIXDataList.Max(x => x.GetDeviceHeightLength());
        }

        /// <summary>
        /// Sets the room to 10000 x 10000 mm, 2600 mm high at offset (0, 0), then hands off the
        /// rest of the reset to ResetRoomSettingAndProjectToDefault.
        /// </summary>
        public void ResetProjectAllSettingsToDefault()
        {
            var roomDataModel = RoomDataModel.Value;
            var editorState = EditorStateModel.Instance!;
            ProjectName.Value = "New Project";
            roomDataModel.RoomWidth.Value = Length.FromMm(10000); 
            roomDataModel.RoomDepth.Value = Length.FromMm(10000);
            roomDataModel.RoomVerticalHeight.Value = Length.FromMm(2600);
            roomDataModel.RoomOffset.Value = LengthPoint.FromMm(0, 0);
            // Dispatcher.Invoke runs the async delegate on the UI thread but returns at its first
            // incomplete await, so the device disconnects may still be running when this method
            // returns.
            System.Windows.Application.Current.Dispatcher.Invoke(async delegate { await ResetRoomSettingAndProjectToDefault(); });
        }

        public async Task ResetRoomSettingAndProjectToDefault()
        {
            var roomDataModel = RoomDataModel.Value;
            var editorState = EditorStateModel.Instance!;

            // Clears the room image fields back to no file, origin, scale 1, no rotation, no
            // bitmap and full opacity.
            roomDataModel.RoomImageData.Value.ImageFileName.Value = "";
            roomDataModel.RoomImageData.Value.ImageTopLeft.Value = LengthPoint.FromPixel(0, 0);
            roomDataModel.RoomImageData.Value.ImageScaleFactor.Value = 1.0;
            roomDataModel.RoomImageData.Value.ImageRotation.Value = 0;
            roomDataModel.RoomImageData.Value.BitmapResource.Value = null;
            roomDataModel.RoomImageData.Value.ImageOpacityPercentage.Value = 100;

            roomDataModel.RoomSpeakerMarkers.Value.Speakers.Clear();

            // Each device is disconnected and disposed before the list is cleared, since Clear
            // alone would drop them without teardown.
            foreach (var item in ZALNENIXDataList)
            {
                await item.DisconnectDevice();
                item.Dispose();
            }
            ZALNENIXDataList.Clear();

            editorState.CurrentSelectedSpeaker.Value = null;
            editorState.DeviceTabState.Value = DeviceTabState.Beam;
            editorState.CurrentProjectFilePath.Value = null;
            // Must come last: the name change and the Clear above both fire UpdateDirtyFlag(true)
            // through the constructor's subscriptions.
            IsDirty.Value = false;
        }

        /// <summary>
        /// Assigns this as parent of every device and of the room model, then lets each set up its
        /// own children; DoDeserialize calls it after PopulateObject has replaced the data.
        /// </summary>
        public override void SetupChildren()
        {
            foreach (var device in ZALNENIXDataList)
            {
                device.Parent = this;
                device.SetupChildren();
            }
            RoomDataModel.Value.Parent = this;
            RoomDataModel.Value.SetupChildren();
        }

        public string? DoSerialize(string? path = null)
        {
            var fileTypeString = string.Join('|', "DMM Project Files(*.dmmproj)", "*.dmmproj");
            var fileName = ProjectName.Value + ".dmmproj";
            // With no path given, a save dialog is shown; cancelling it returns null without
            // writing anything.
            var filePath = path ?? DmmFile.ShowSaveFileDialog(fileTypeString, fileName);
            if (filePath == null)
            {
                return filePath;
            }
            // Properties marked JsonIgnore, such as IsDirty and IsAllMute, are left out of the
            // saved JSON.
            var serializedJsonString = JsonConvert.SerializeObject(this, Formatting.None, CustomConvertSetting.Setting);

            // zip圧縮
            using var compressedStream = new MemoryStream();
            // The leaveOpen argument keeps the MemoryStream usable after the archive is disposed,
            // and disposing the archive is what finishes writing the zip into it.
            using (var archive = new ZipArchive(compressedStream, ZipArchiveMode.Create, true))
            {
                // 複数ファイルを圧縮する場合は下記コード部を、人数分 or 圧縮したいファイル分コピーして圧縮する。
                using (var entryStream = archive.CreateEntry(JsonFileName).Open())
                using (var streamWriter = new StreamWriter(entryStream))
                {
                    streamWriter.Write(serializedJsonString);
                }

                var imagePath = RoomDataModel.Value.RoomImageData.Value.ImageFileName.ToString();
                // The room image is stored under its file name alone, which is how DoDeserialize
                // looks it up; a missing file is skipped silently.
                if (File.Exists(imagePath))
                {
                    archive.CreateEntryFromFile(imagePath, Path.GetFileName(imagePath));
                }
            }
            // FileMode.Create overwrites any existing file at the path.
            using (var fileStream = new FileStream(filePath, FileMode.Create))
            {
                // Rewinds the stream, whose position sits at the end after writing, so the whole
                // zip is copied.
                compressedStream.Seek(0, SeekOrigin.Begin);

                // ストリームコピー(Stream -> FileStream)
                compressedStream.CopyTo(fileStream);
            }
            return filePath;
        }

        /// <summary>
        /// Returns the path on success and null both on a cancelled dialog and on any exception,
        /// which is only written to the console.
        /// </summary>
        public string? DoDeserialize(string? path = null)
        {
            try
            {
                var filePath = "";
                if (path == null)
                {
                    var fileTypeString = string.Join('|', "DMM Project Files(*.dmmproj)", "*.dmmproj");
                    filePath = DmmFile.ShowOpenFileDialog(fileTypeString);
                    if (filePath == null)
                    {
                        return filePath;
                    }
                }
                else
                {
                    filePath = path;
                }
                using var archive = ZipFile.OpenRead(filePath);
                // A zip without Project.json throws here and ends up as a null return from the
                // catch block.
                var entry = archive.GetEntry(JsonFileName) ?? throw new FileLoadException($"{JsonFileName} が見つかりません。");
                var deserializedJsonString = "";
                // jsonファイルなどの圧縮後のファイルを読み込む場合
                using (var stream = entry.Open())
                using (var streamReader = new StreamReader(stream))
                {
                    deserializedJsonString = streamReader.ReadToEnd();
                }

                // An empty JSON entry leaves the current project untouched but still reports
                // success with the path.
                if (string.IsNullOrEmpty(deserializedJsonString))
                {
                    return filePath;
                }

                // PopulateObject fills this existing instance, so the constructor's subscriptions
                // stay attached and changes made while loading raise the dirty flag.
                JsonConvert.PopulateObject(deserializedJsonString, this, CustomConvertSetting.Setting);
                SetupChildren();
                foreach (var item in ZALNENIXDataList)
                {
                    // When the two differ, ModelType is rebuilt from the stored ModelName: an
                    // empty name maps to ZALNENIX1061DAN and an unrecognised one to Unknown.
                    if (item.ModelType.ToString() != item.ModelName.Value)
                    {
                        item.ModelType.Value = item.ModelName.Value switch
                        {
                            "ZALNENIX1061DAN" => DeviceModelType.ZALNENIX1061DAN,
                            "ZALNENIX1061LK" => DeviceModelType.ZALNENIX1061LK,
                            "" => DeviceModelType.ZALNENIX1061DAN,
                            _ => DeviceModelType.Unknown,
                        };
                    }
                    item.SetupChildren();
                    // Reapplies the loaded installation height through the device's own update
                    // path, after SetupChildren has linked it.
                    item.UpdateInstallationHeight(item.DeviceSetupData.Value.InstallationHeight.Value);
                    DmmAudioChColorRefreshEvent.Publish(item);

                }
                // Renumbers CurrentIndex to list order, as the add and remove paths do.
                ZALNENIXDataList.Select((x, i) => (x, i)).ForEach(m =>
                {
                    m.x.CurrentIndex.Value = m.i;
                });
                EditorStateModel.Instance?.IncreaseViewRefreshCounter();
                EditorStateModel.Instance?.UpdateDeviceSelection(null);

                var roomImageFileName = RoomDataModel.Value.RoomImageData.Value.ImageFileName.ToString();
                // The image is found by file name only, matching how DoSerialize stored it; if
                // there is no such entry, loading ends without an image.
                var roomImageEntry = archive.GetEntry(Path.GetFileName(roomImageFileName));
                if (roomImageEntry == null)
                {
                    return filePath;
                }
                using (var stream = roomImageEntry.Open())
                using (var memoryStream = new MemoryStream())
                {
                    // The entry is copied into a MemoryStream before being handed to
                    // LoadFileFromProjectFile.
                    stream.CopyTo(memoryStream);
                    RoomDataModel.Value.RoomImageData.Value.LoadFileFromProjectFile(memoryStream);
                }

                return filePath;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
                return null;
            }
        }
    }
}

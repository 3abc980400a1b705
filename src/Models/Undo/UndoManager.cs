/*
 * Keeps an undo and redo history for the editor by copying values out of the reactive editor,
 * project, room, speaker and device models into plain memento objects, and writing them back
 * later. After an edit, TakeSnapshot makes a new snapshot the current one and moves the previous
 * current snapshot onto the undo stack, so the current snapshot matches the screen and is never on
 * either stack. ExecuteUndo and ExecuteRedo pop a snapshot from one stack, apply it through
 * ApplySnapshot, and move the old current snapshot onto the other stack. ApplySnapshot matches
 * devices and speakers by GUID, rebuilds beam areas and restores the selection. UploadDataAsync
 * then sends the data to online devices.
 */
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models.SettingParameters;
using DigitalMicrophoneManager.Resources;
using Prism.Ioc;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace DigitalMicrophoneManager.Models.Undo
{
    /// <summary>
    /// Other code reaches this manager through the static Instance property. The three snapshot
    /// slots (current, undo and redo) are only changed together inside TakeSnapshot, ExecuteUndo,
    /// ExecuteRedo and Clear.
    /// </summary>
    public class UndoManager
    {
        /// <summary>
        /// Snapshot of the state the editor shows now. It is null before the first TakeSnapshot and
        /// after Clear. In that case the next snapshot becomes current without adding anything to
        /// the undo stack, so the first state can never be undone past.
        /// </summary>
        private Memento _currentSnapShot;

        /// <summary>
        /// Each flag is true only when its stack is non-empty and the device tab is not Audio.
        /// Callers such as commands can bind to these flags.
        /// </summary>
        public ReactiveProperty<bool> IsUndoEnabled { get; set; }
        public ReactiveProperty<bool> IsRedoEnabled { get; set; }
        /// <summary>
        /// Both histories are used as stacks: pushes and pops happen only at the back, so PopBack
        /// always returns the most recent entry.
        /// </summary>
        private Deque<Memento> _undoStack = new Deque<Memento>(20);
        private Deque<Memento> _redoStack = new Deque<Memento>(20);

        /// <summary>
        /// These flags start as true because both stacks start empty. They are not tied to the
        /// stacks automatically, so every method that changes a stack assigns them again
        /// afterwards.
        /// </summary>
        private ReactiveProperty<bool> _isUndoStackEmpty = new ReactiveProperty<bool>(true);
        private ReactiveProperty<bool> _isRedoStackEmpty = new ReactiveProperty<bool>(true);

        public UndoManager()
        {
            // Without an editor state, both flags are plain properties that stay false. Undo and
            // redo then remain disabled for the whole life of this instance.
            var editorState = EditorStateModel.Instance;
            if (editorState is null)
            {
                IsUndoEnabled = new ReactiveProperty<bool>();
                IsRedoEnabled = new ReactiveProperty<bool>();
                return;
            }

            // Example: with two undo entries, _isUndoStackEmpty is false and its inverse is true.
            // If the tab is Audio, the second input is false, so IsUndoEnabled is false even
            // though history exists.
            IsUndoEnabled = _isUndoStackEmpty.Inverse().CombineLatest(editorState.DeviceTabState.Select(x => x != DeviceTabState.Audio), (x, y) => x && y).ToReactiveProperty();
            IsRedoEnabled = _isRedoStackEmpty.Inverse().CombineLatest(editorState.DeviceTabState.Select(x => x != DeviceTabState.Audio), (x, y) => x && y).ToReactiveProperty();
        }

        /// <summary>
        /// The manager is resolved from the Prism container on every access. Whether callers share
        /// one instance depends on how it is registered there.
        /// </summary>
        public static UndoManager Instance => ContainerLocator.Container.Resolve<UndoManager>();

        /// <summary>
        /// 現在の状態をスナップショットとして保存する
        /// </summary>
        public void TakeSnapshot()
        {
            // Without an editor or an open project, the call does nothing and the history stays
            // unchanged.
            var editorState = EditorStateModel.Instance;
            if (editorState is null)
            {
                return;
            }

            var projectData = editorState.CurrentProject.Value;
            if (projectData is null)
            {
                return;
            }

            var roomData = projectData.RoomDataModel.Value;
            var roomImageData = roomData.RoomImageData.Value;

            // スナップショットを作成する
            var snapshot = new Memento
            {
                ApplicationState =
                {
                    CurrentViewLevel = editorState.CurrentViewLevel.Value,
                    CurrentZoomScaleFactorPercentage = editorState.CurrentZoomScaleFactorPercentage.Value,
                    RoomScrollPositionX = editorState.RoomScrollPositionX.Value,
                    RoomScrollPositionY = editorState.RoomScrollPositionY.Value,
                    SelectedDeviceGuid = editorState.CurrentSelectedDevice.Value?.DeviceGuid ?? Guid.Empty,
                    SelectedBeamAreaGuid = editorState.CurrentSelectedBeamArea.Value?.AreaGuid ?? Guid.Empty,
                    SelectedSpeakerGuid = editorState.CurrentSelectedSpeaker.Value?.SpeakerGuid ?? Guid.Empty,
                    DeviceTabState = editorState.DeviceTabState.Value,
                },
                Project =
                {
                    ProjectName = projectData.ProjectName.Value,
                    RoomWidth = roomData.RoomWidth.Value,
                    RoomDepth = roomData.RoomDepth.Value,
                    RoomOffset = roomData.RoomOffset.Value,
                    RoomVerticalHeight = roomData.RoomVerticalHeight.Value,
                    GridInterval = roomData.GridInterval.Value,
                    ImageOpacityPercentage = roomImageData.ImageOpacityPercentage.Value,
                    ImageTopLeft = roomImageData.ImageTopLeft.Value,
                    ImageRotation = roomImageData.ImageRotation.Value,
                    ImageScaleFactor = roomImageData.ImageScaleFactor.Value,
                    Speakers = projectData.RoomDataModel.Value.RoomSpeakerMarkers.Value.Speakers
                        .Select(x => new SpeakerMemento
                        {
                            Center = x.Center.Value,
                            InstallationHeight = x.InstallationHeight.Value,
                            Key = x.Key.Value,
                            SpeakerGuid = x.SpeakerGuid,
                        }).ToList(),
                },
                Devices = projectData.ZALNENIXDataList
                    .Select(d => (d, setupData: d.DeviceSetupData.Value, presetData: d.CurrentPresetData.Value,
                        beamSettings: d.CurrentPresetData.Value.BeamSettings.Value))
                    .Select(x => new DeviceMemento
                    {
                        DeviceGuid = x.d.DeviceGuid,
                        ModelName = x.d.ModelName.Value,
                        ModelType = x.d.ModelType.Value,
                        DeviceName = x.d.SystemSettings.Value.DeviceName.Value,
                        Color = x.setupData.DeviceColorType.Value,
                        Center = x.setupData.Center.Value,
                        InstallationHeight = x.setupData.InstallationHeight.Value,
                        HorizontalAngle = x.setupData.HorizontalAngle.Value,
                        AngleOfSoundCollectionArea = x.presetData.AngleOfSoundCollectionArea.Value,
                        CameraGroupPresetList = x.d.CurrentPresetData.Value.CameraGroupPresetList.Select(a => new CameraPair { Group = a.Group, Preset = a.Preset }).ToList(),
                        DynamicAreas = x.beamSettings.DynamicAreaList.Select(a => new BeamAreaMemento
                        {
                            BeamArea = a.BeamArea.Value,
                            Key = a.Key.Value,
                            AreaType = a.AreaType.Value,
                            ViewLevel = a.ViewLevel.Value,
                            AreaGuid = a.AreaGuid,
                        }).ToList(),
                        SeparateChannels = x.beamSettings.SeparateChannelList.Select(a => new BeamAreaMemento
                        {
                            BeamArea = a.BeamArea.Value,
                            Key = a.Key.Value,
                            AreaType = a.AreaType.Value,
                            ViewLevel = a.ViewLevel.Value,
                            ChannelNumber = a.ChannelNumber.Value,
                            AreaGuid = a.AreaGuid,
                        }).ToList(),
                        ExclusionAreas = x.beamSettings.ExclusionAreaList.Select(a => new BeamAreaMemento
                        {
                            BeamArea = a.BeamArea.Value,
                            Key = a.Key.Value,
                            AreaType = a.AreaType.Value,
                            ViewLevel = a.ViewLevel.Value,
                            AreaGuid = a.AreaGuid,
                        }).ToList(),
                        CameraAreas = x.beamSettings.CameraAreaList.Select(a => new BeamAreaMemento
                        {
                            BeamArea = a.BeamArea.Value,
                            Key = a.Key.Value,
                            AreaType = a.AreaType.Value,
                            ViewLevel = a.ViewLevel.Value,
                            CameraAreaGroupNumber = a.CameraAreaGroupNumber.Value,
                            AreaGuid = a.AreaGuid,
                        }).ToList(),
                    }).ToList(),
            };

            // Order matters: the old current snapshot goes to the undo stack before the new one
            // replaces it. Example: after snapshots A, B and C, undo holds [A, B] and C is
            // current.
            if (_currentSnapShot is not null)
            {
                _undoStack.PushBack(_currentSnapShot);
            }
            _currentSnapShot = snapshot;

            // A new edit starts a new branch, so any redo entries are dropped because their states
            // can no longer be reached by undoing.
            _redoStack.Clear();

            // Refreshing these flags updates IsUndoEnabled and IsRedoEnabled through their
            // CombineLatest pipelines.
            _isUndoStackEmpty.Value = _undoStack.IsEmpty;
            _isRedoStackEmpty.Value = _redoStack.IsEmpty;
        }

        /// <summary>
        /// Undoを実行する。
        /// </summary>
        public void ExecuteUndo()
        {
            try
            {
                // This guard uses the combined flag, so it also blocks undo while the Audio tab is
                // active. Through this path, PopBack is never called on an empty stack.
                if (!IsUndoEnabled.Value)
                {
                    return;
                }

                // The snapshot is popped before it is applied. If applying fails (no editor, or
                // the user declines to delete devices), it is pushed back and the history stays as
                // it was.
                var snapshot = _undoStack.PopBack();
                if (!ApplySnapshot(snapshot))
                {
                    _undoStack.PushBack(snapshot);
                    return;
                }

                // Trace: undo [A, B], current C. Undo pops B, applies it, pushes C onto redo and
                // makes B current. The result is undo [A], redo [C], current B.
                if (_currentSnapShot is not null)
                {
                    _redoStack.PushBack(_currentSnapShot);
                }
                _currentSnapShot = snapshot;

                _isUndoStackEmpty.Value = _undoStack.IsEmpty;
                _isRedoStackEmpty.Value = _redoStack.IsEmpty;
                // The upload starts only after the stacks and flags are final. The method does not
                // wait for the dialog's asynchronous work to finish.
                UploadDataAsync();
            }
            catch (Exception ex)
            {
                // The exception is written to the console and then rethrown, so the caller still
                // receives it.
                Console.WriteLine(ex);
                throw;
            }
        }

        /// <summary>
        /// Redoを実行する
        /// </summary>
        public void ExecuteRedo()
        {
            try
            {
                // Redo mirrors undo with the stacks swapped. It is also blocked while the Audio
                // tab is active.
                if (!IsRedoEnabled.Value)
                {
                    return;
                }

                // Trace: undo [A], redo [C], current B. Redo pops C, applies it, pushes B onto
                // undo and makes C current. The result is undo [A, B], redo [], current C.
                var snapshot = _redoStack.PopBack();
                if (!ApplySnapshot(snapshot))
                {
                    _redoStack.PushBack(snapshot);
                    return;
                }

                if (_currentSnapShot is not null)
                {
                    _undoStack.PushBack(_currentSnapShot);
                }
                _currentSnapShot = snapshot;

                _isUndoStackEmpty.Value = _undoStack.IsEmpty;
                _isRedoStackEmpty.Value = _redoStack.IsEmpty;
                UploadDataAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }

        /// <summary>
        /// UndoスタックとRedoスタックをクリア
        /// </summary>
        public void Clear()
        {
            // Clearing the current snapshot as well means the next TakeSnapshot becomes a fresh
            // baseline with nothing to undo.
            _currentSnapShot = null;
            _undoStack.Clear();
            _redoStack.Clear();

            _isUndoStackEmpty.Value = _undoStack.IsEmpty;
            _isRedoStackEmpty.Value = _redoStack.IsEmpty;
        }

        /// <summary>
        /// Writes a snapshot back into the live models and returns false only when there is no
        /// editor or the user cancels a device deletion. Steps run in order: sort existing devices
        /// and speakers, confirm, restore plain values, add missing items, remove extra items,
        /// overwrite the kept items, then restore the selection.
        /// </summary>
        private bool ApplySnapshot(Memento snapshot)
        {
            var editorState = EditorStateModel.Instance;
            if (editorState is null)
            {
                return false;
            }

            var projectData = editorState.CurrentProject.Value;
            var roomData = projectData.RoomDataModel.Value;
            var roomImageData = roomData.RoomImageData.Value;
            var roomSpeakerMarkers = roomData.RoomSpeakerMarkers.Value;

            // スナップショットに保存されているデバイス・スピーカー情報と現在のデータを比較して、削除対象を抽出する。
            List<ZALNENIXDeviceDataModel> removeDevices = new List<ZALNENIXDeviceDataModel>();
            List<ZALNENIXDeviceDataModel> useDevices = new List<ZALNENIXDeviceDataModel>();
            List<SpeakerModel> removeSpeakers = new List<SpeakerModel>();
            // A live device whose DeviceGuid does not appear in the snapshot will be deleted.
            // Every other live device is kept and later overwritten.
            foreach (var device in projectData.ZALNENIXDataList)
            {
                if (snapshot.Devices.Find(x => x.DeviceGuid == device.DeviceGuid) is null)
                {
                    removeDevices.Add(device);
                }
                else
                {
                    useDevices.Add(device);
                }
            }

            // Speakers are sorted the same way by SpeakerGuid, but their deletion needs no
            // confirmation.
            foreach (var speaker in roomSpeakerMarkers.Speakers)
            {
                if (snapshot.Project.Speakers.Find(x => x.SpeakerGuid == speaker.SpeakerGuid) is null)
                {
                    removeSpeakers.Add(speaker);
                }
            }

            // 削除対象のデバイスがある場合は、削除の確認を行う。
            if (removeDevices.Count > 0 && DmmMessageDialog.Show(DmmDialogMessage.TryToDeleteDevice) != MessageBoxResult.OK)
            {
                return false;
            }

            // アプリケーションに関する設定
            editorState.CurrentViewLevel.Value = snapshot.ApplicationState.CurrentViewLevel;
            editorState.CurrentZoomScaleFactorPercentage.Value = snapshot.ApplicationState.CurrentZoomScaleFactorPercentage;
            editorState.RoomScrollPositionX.Value = snapshot.ApplicationState.RoomScrollPositionX;
            editorState.RoomScrollPositionY.Value = snapshot.ApplicationState.RoomScrollPositionY;
            // Restoring the tab also feeds the CombineLatest pipelines, so undo and redo become
            // unavailable again if the snapshot was taken on the Audio tab.
            editorState.DeviceTabState.Value = snapshot.ApplicationState.DeviceTabState;

            // プロジェクトの名前
            projectData.ProjectName.Value = snapshot.Project.ProjectName;
            // 部屋のサイズ
            roomData.RoomWidth.Value = snapshot.Project.RoomWidth;
            roomData.RoomDepth.Value = snapshot.Project.RoomDepth;
            roomData.RoomOffset.Value = snapshot.Project.RoomOffset;
            roomData.RoomVerticalHeight.Value = snapshot.Project.RoomVerticalHeight;
            roomData.GridInterval.Value = snapshot.Project.GridInterval;
            // 背景画像のデータ
            roomImageData.ImageOpacityPercentage.Value = snapshot.Project.ImageOpacityPercentage;
            roomImageData.ImageTopLeft.Value = snapshot.Project.ImageTopLeft;
            roomImageData.ImageRotation.Value = snapshot.Project.ImageRotation;
            roomImageData.ImageScaleFactor.Value = snapshot.Project.ImageScaleFactor;

            // 追加対象のデバイスを探索して、デバイスを追加する
            foreach (var deviceSnapshot in snapshot.Devices)
            {
                // A device in the snapshot that is not in the live list, for example one deleted
                // after the snapshot was taken, is recreated with its original GUID.
                if (!projectData.ZALNENIXDataList.Any(x => x.DeviceGuid == deviceSnapshot.DeviceGuid))
                {
                    // Only the model name and type, GUID, position, height and device name are set
                    // here. Its index is the current list count, so it is appended at the end.
                    // Color, angles, camera presets and beam areas are filled in by the overwrite
                    // loop below, because the device is in the list by then.
                    var device = new ZALNENIXDeviceDataModel
                    {
                        ModelName =
                        {
                            Value = deviceSnapshot.ModelName,
                        },
                        ModelType =
                        {
                            Value = deviceSnapshot.ModelType,
                        },
                        DeviceGuid = deviceSnapshot.DeviceGuid,
                        DeviceSetupData =
                        {
                            Value =
                            {
                                Center =
                                {
                                    Value = deviceSnapshot.Center,
                                },
                                InstallationHeight =
                                {
                                    Value = deviceSnapshot.InstallationHeight,
                                },
                            },
                        },
                        SystemSettings =
                        {
                            Value =
                            {
                                DeviceName =
                                {
                                    Value = deviceSnapshot.DeviceName,
                                },
                            },
                        },
                        CurrentIndex =
                        {
                            Value = projectData.ZALNENIXDataList.Count,
                        },
                        Parent = projectData,
                    };
                    projectData.ZALNENIXDataList.Add(device);
                }
            }

            // 追加対象のスピーカーを探索して、スピーカーを追加する
            foreach (var speakerSnapshot in snapshot.Project.Speakers)
            {
                // Missing speakers are recreated with their saved GUID, so the lookups by GUID
                // further down find them.
                if (!roomSpeakerMarkers.Speakers.Any(x => x.SpeakerGuid == speakerSnapshot.SpeakerGuid))
                {
                    // The constructor arguments are not kept as they are: the initializer sets
                    // Center, InstallationHeight and Key from the snapshot, and the overwrite loop
                    // below sets them again.
                    var speaker = new SpeakerModel(1, 1, 1, 1)
                    {
                        SpeakerGuid = speakerSnapshot.SpeakerGuid,
                        Center =
                        {
                            Value = speakerSnapshot.Center,
                        },
                        InstallationHeight =
                        {
                            Value = speakerSnapshot.InstallationHeight,
                        },
                        Key =
                        {
                            Value = speakerSnapshot.Key,
                        },
                        Parent = roomSpeakerMarkers,
                    };
                    roomSpeakerMarkers.Speakers.Add(speaker);
                }
            }

            // 削除対象のデバイスを探索して、削除する
            foreach (var device in removeDevices)
            {
                // Each removed device is disposed before it leaves the list. Removal happens after
                // the additions, so devices that are kept never see an empty list.
                device.Dispose();
                projectData.ZALNENIXDataList.Remove(device);
            }

            // 削除対象のスピーカーを探索して、削除する
            foreach (var speaker in removeSpeakers)
            {
                speaker.Dispose();
                roomSpeakerMarkers.Speakers.Remove(speaker);
            }

            // 復元対象のデバイスの変数を維持したまま、値の上書きを行う
            ZALNENIXBeamAreaModel beamArea = null;
            // Kept devices are updated in place rather than replaced, so other objects holding
            // these models keep valid references. After the adds and removes above, every device
            // in this list has a matching snapshot entry.
            foreach (var device in projectData.ZALNENIXDataList)
            {
                // The websocket sender is unregistered before any values are written and
                // registered again only after the device's lists have been rebuilt at the end of
                // this iteration.
                device.UnregisterWebSocketSender();
                var dc = snapshot.Devices.Find(x => x.DeviceGuid == device.DeviceGuid);
                if (dc is null)
                {
                    removeDevices.Add(device);
                    continue;
                }

                var setupData = device.DeviceSetupData.Value;
                var preset = device.CurrentPresetData.Value;
                var beamSettings = preset.BeamSettings.Value;

                // スナップショットから値を設定
                setupData.DeviceColorType.Value = dc.Color;
                setupData.Center.Value = dc.Center;
                setupData.InstallationHeight.Value = dc.InstallationHeight;
                setupData.HorizontalAngle.Value = dc.HorizontalAngle;
                preset.AngleOfSoundCollectionArea.Value = dc.AngleOfSoundCollectionArea;
                device.SystemSettings.Value.DeviceName.Value = dc.DeviceName;

                // The preset list is refilled with new CameraPair copies, so the live list never
                // shares entries with the snapshot and later edits cannot change the history.
                device.CurrentPresetData.Value.CameraGroupPresetList.Clear();
                foreach (var p in dc.CameraGroupPresetList)
                {
                    CameraPair cp = new CameraPair
                    {
                        Group = p.Group,
                        Preset = p.Preset,
                    };
                    device.CurrentPresetData.Value.CameraGroupPresetList.Add(cp);
                }

                // ビームエリア系リストを一旦クリアして再追加
                foreach (var existingArea in beamSettings.DynamicAreaList
                             .Concat(beamSettings.SeparateChannelList)
                             .Concat(beamSettings.ExclusionAreaList)
                             .Concat(beamSettings.CameraAreaList))
                {
                    // Old areas are disposed before the four lists are cleared. The areas are then
                    // rebuilt from the snapshot with their saved AreaGuid, which lets the
                    // selection lookup below find them.
                    existingArea.Dispose();
                }

                beamSettings.DynamicAreaList.Clear();
                beamSettings.SeparateChannelList.Clear();
                beamSettings.ExclusionAreaList.Clear();
                beamSettings.CameraAreaList.Clear();

                // The AreaType of each rebuilt area comes from the list it belongs to, not from
                // the AreaType stored in the memento. Each area gets PostConstructor and then
                // StartWebSocketSynchronization before it is added to its list.
                foreach (var area in dc.DynamicAreas)
                {
                    var model = new ZALNENIXBeamAreaModel
                    {
                        Key =
                        {
                            Value = area.Key,
                        },
                        BeamArea =
                        {
                            Value = area.BeamArea,
                        },
                        AreaType =
                        {
                            Value = AreaType.DynamicArea,
                        },
                        ViewLevel =
                        {
                            Value = area.ViewLevel,
                        },
                        Parent = beamSettings,
                        AreaGuid = area.AreaGuid,
                    };
                    // webSocket関連の初期化
                    model.PostConstructor();
                    model.StartWebSocketSynchronization();
                    beamSettings.DynamicAreaList.Add(model);
                }

                // Separate channels also restore their ChannelNumber, which the other area kinds
                // do not carry.
                foreach (var area in dc.SeparateChannels)
                {
                    var model = new ZALNENIXBeamAreaModel
                    {
                        Key =
                        {
                            Value = area.Key,
                        },
                        BeamArea =
                        {
                            Value = area.BeamArea,
                        },
                        AreaType =
                        {
                            Value = AreaType.SeparateChannel,
                        },
                        ViewLevel =
                        {
                            Value = area.ViewLevel,
                        },
                        ChannelNumber =
                        {
                            Value = area.ChannelNumber,
                        },
                        Parent = beamSettings,
                        AreaGuid = area.AreaGuid,
                    };
                    // webSocket関連の初期化
                    model.PostConstructor();
                    model.StartWebSocketSynchronization();
                    beamSettings.SeparateChannelList.Add(model);
                }

                // Exclusion areas are rebuilt in the same way as dynamic areas, with only the area
                // type differing.
                foreach (var area in dc.ExclusionAreas)
                {
                    var model = new ZALNENIXBeamAreaModel
                    {
                        Key =
                        {
                            Value = area.Key,
                        },
                        BeamArea =
                        {
                            Value = area.BeamArea,
                        },
                        AreaType =
                        {
                            Value = AreaType.ExclusionArea,
                        },
                        ViewLevel =
                        {
                            Value = area.ViewLevel,
                        },
                        Parent = beamSettings,
                        AreaGuid = area.AreaGuid,
                    };
                    // webSocket関連の初期化
                    model.PostConstructor();
                    model.StartWebSocketSynchronization();
                    beamSettings.ExclusionAreaList.Add(model);
                }

                foreach (var area in dc.CameraAreas)
                {
                    // Camera areas restore their group number and share the device's
                    // CameraGroupPresetList object, which was refilled just above.
                    var model = new ZALNENIXBeamAreaModel
                    {
                        Key =
                        {
                            Value = area.Key,
                        },
                        BeamArea =
                        {
                            Value = area.BeamArea,
                        },
                        AreaType =
                        {
                            Value = AreaType.CameraArea,
                        },
                        ViewLevel =
                        {
                            Value = area.ViewLevel,
                        },
                        CameraAreaGroupNumber =
                        {
                            Value = area.CameraAreaGroupNumber,
                        },
                        CameraGroupPresetList = device.CurrentPresetData.Value.CameraGroupPresetList,
                        Parent = beamSettings,
                        AreaGuid = area.AreaGuid,
                    };
                    // webSocket関連の初期化
                    model.PostConstructor();
                    model.StartWebSocketSynchronization();
                    beamSettings.CameraAreaList.Add(model);
                }

                // 選択情報の再登録
                var selectedBeamArea = beamSettings.DynamicAreaList
                    .Concat(beamSettings.SeparateChannelList)
                    .Concat(beamSettings.ExclusionAreaList)
                    .Concat(beamSettings.CameraAreaList)
                    .FirstOrDefault(x => x.AreaGuid == snapshot.ApplicationState.SelectedBeamAreaGuid);
                // The match is searched across all four lists of each device. If more than one
                // device holds the saved area GUID, the last one in the loop wins.
                if (selectedBeamArea is not null)
                {
                    beamArea = selectedBeamArea;
                }

                device.RegisterWebSocketSender();
            }

            // 復元対象のスピーカーの変数を維持したまま、値の上書きを行う
            foreach (var speaker in roomSpeakerMarkers.Speakers)
            {
                // Every speaker's sender is unregistered, but it is registered again only when a
                // snapshot entry exists. After the removals, every remaining speaker has one.
                speaker.UnregisterWebSocketSender();
                var speakerSnap = snapshot.Project.Speakers.Find(x => x.SpeakerGuid == speaker.SpeakerGuid);
                if (speakerSnap is not null)
                {
                    speaker.Center.Value = speakerSnap.Center;
                    speaker.InstallationHeight.Value = speakerSnap.InstallationHeight;
                    speaker.Key.Value = speakerSnap.Key;
                    speaker.RegisterWebSocketSender();
                }
            }

            // 選択情報の再登録
            var selectedDevice = projectData.ZALNENIXDataList.FirstOrDefault(x => x.DeviceGuid == snapshot.ApplicationState.SelectedDeviceGuid);
            // FirstOrDefault gives null when no live object has the saved GUID, and that null is
            // passed on to the selection update.
            var selectedSpeaker = roomSpeakerMarkers.Speakers.FirstOrDefault(x => x.SpeakerGuid == snapshot.ApplicationState.SelectedSpeakerGuid);

            // The device and the beam area are passed together. beamArea keeps its initial null
            // when no rebuilt area matched the saved area GUID.
            editorState.UpdateDeviceSelection(selectedDevice, beamArea);
            editorState.UpdateSpeakerSelection(selectedSpeaker);
            return true;
        }

        /// <summary>
        /// 即座に更新
        /// </summary>
        public void UploadDataAsync()
        {
            // Despite its name, this method returns void and does not wait for the upload it
            // starts inside the dialog continuation.
            var editorState = EditorStateModel.Instance;
            if (editorState is null)
            {
                return;
            }

            var project = editorState.CurrentProject.Value;
            var devices = project.ZALNENIXDataList;

            // オンラインのデバイスが一つもなければ何もしない
            if (devices.All(x => x.ConnectionState.Value != DeviceConnectionState.ConnectedOnline))
            {
                // All returns true for an empty device list, so a project with no devices also
                // returns here without showing a dialog.
                return;
            }

            // Example: with three devices of which one is online, the dialog is shown and only
            // that one device is uploaded.
            DmmMessageDialog.ShowWithContinuation(
                DmmDialogMessage.DeviceSyncMessage,
                async () =>
                {
                    foreach (var device in devices)
                    {
                        if (device.ConnectionState.Value == DeviceConnectionState.ConnectedOnline)
                        {
                            // Devices are exported and uploaded one after another because each
                            // upload is awaited. A device whose NetworkService is null is exported
                            // but skipped.
                            var receive = device.ExportToHttp();
                            if (device.NetworkService.Value != null) await device.NetworkService.Value.HttpUploadCurrentDataAsync(receive);
                        }
                    }
                    // The dialog stays open for the configured number of seconds after the last
                    // upload. Dispatcher.Invoke then clears it on the UI thread, whichever thread
                    // the continuation resumes on.
                    await Task.Delay(TimeSpan.FromSeconds(ApplicationBehavior.Instance.SyncCurrentDataWaitSec));
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        DmmMessageDialog.ClearDialog();
                    });
                });
        }
    }
}

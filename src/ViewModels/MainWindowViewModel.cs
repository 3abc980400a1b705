/*
 * Connects the editor's shared state to the main window and handles its menu, keyboard and startup
 * commands. Reactive properties mirror EditorStateModel and AudioEditorStateModel values for
 * binding. Command handlers drive the project lifecycle (new, save, save as, load, close, exit,
 * return to the start window), device deletion, audio channel copy and paste, and undo/redo. When
 * content is rendered, StartOrProject picks the first action from DataManager.StartMode.
 * ProjectDataModel.IsDirty and EditorStateModel.CurrentProjectFilePath are shared by every
 * handler. Each operation that discards the project first asks whether to save and goes through
 * DoSave.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.Network;
using DigitalMicrophoneManager.Models.SettingParameters;
using static DigitalMicrophoneManager.Enums.ApplicationState;
using DigitalMicrophoneManager.Models.Undo;
using DigitalMicrophoneManager.Models.Update;
using DigitalMicrophoneManager.Resources;
using DigitalMicrophoneManager.Views;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace DigitalMicrophoneManager.ViewModels
{
    /// <summary>
    /// Most logic lives in lambdas subscribed in the constructor, and each subscription is added to
    /// Disposable so it ends with the view model.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase
    {
        public ReactiveProperty<string> Title { get; }

        public ReactiveProperty<Visibility> IsDialogBackgroundImageVisible { get; }
        /// <summary>
        /// Starts at CtxPanelState.DeviceList and then follows
        /// EditorStateModel.ContextualPanelState.
        /// </summary>
        public ReadOnlyReactiveProperty<CtxPanelState> AppState { get; }
        public ReadOnlyReactiveProperty<Enums.DeviceTabState> DeviceTabState { get; }
        /// <summary>
        /// True exactly when CurrentSelectedDevice holds a non-null device.
        /// </summary>
        public ReadOnlyReactiveProperty<bool> IsDeviceSelected { get; }
        public ReadOnlyReactiveProperty<int> ViewRefreshCounter { get; }
        public ReactiveProperty<Visibility> AudioChCopyPasteSectionVisibility { get; }

        /// <summary>
        /// Each request has its own EventAggregator instance, so a PubSubEvent published on one
        /// reaches only listeners subscribed through that same instance.
        /// </summary>
        public EventAggregator CloseWindowRequest { get; } = new EventAggregator();
        public EventAggregator CreateRoomEditorRequest { get; } = new EventAggregator();
        public EventAggregator EraseRoomEditorRequest { get; } = new EventAggregator();
        public EventAggregator testRequest { get; } = new EventAggregator();

        /// <summary>
        /// Starts collapsed and becomes visible only at the end of StartOrProject.
        /// </summary>
        public ReactiveProperty<Visibility> IsRoomEditControlVisible { get; } =
            new ReactiveProperty<Visibility>(Visibility.Collapsed);

        public ReactiveCommand ContentRenderedCommand { get; } = new ReactiveCommand();
        public ReactiveCommand WindowClosingCommand { get; } = new ReactiveCommand();
        public ReactiveCommand AudioChPasteCommand { get; } = new ReactiveCommand();
        public ReactiveCommand AudioChCopyCancelCommand { get; } = new ReactiveCommand();
        /// <summary>
        /// The parameter chooses whether CreateProjectDialog is skipped; null is treated as false.
        /// </summary>
        public ReactiveCommand<bool?> NewProjectCommand { get; } = new ReactiveCommand<bool?>();
        public ReactiveCommand SaveCommand { get; } = new ReactiveCommand();
        public ReactiveCommand SaveAsCommand { get; } = new ReactiveCommand();
        /// <summary>
        /// A null path makes the handler open a file dialog instead.
        /// </summary>
        public ReactiveCommand<string> LoadCommand { get; } = new ReactiveCommand<string>();
        public ReactiveCollection<string> RecentOpenedProjectPaths { get; }
        public ReactiveCommand CloseCommand { get; } = new ReactiveCommand();
        public ReactiveCommand ExitCommand { get; } = new ReactiveCommand();
        public ReactiveCommand ReturnToStartWindowCommand { get; } = new ReactiveCommand();
        public ReactiveCommand DeleteKeyCommand { get; } = new ReactiveCommand();
        public ReactiveCommand EscapeKeyCommand { get; } = new ReactiveCommand();
        public ReactiveCommand F1KeyCommand { get; } = new ReactiveCommand();
        public ReactiveCommand<string> ShowDialogCommand { get; } = new ReactiveCommand<string>();
        public ReactiveCommand UndoCommand { get; } = new ReactiveCommand();
        public ReactiveCommand RedoCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// Kept as fields because WindowClosing and StartOrProject also use them outside the
        /// constructor's closures.
        /// </summary>
        readonly ProjectDataModel _project;
        readonly EditorStateModel _stateModel;

        public MainWindowViewModel(IRegionManager regionManager,
            DataManager dataMan,
            ProjectDataModel project,
            EditorStateModel stateModel,
            DeviceFindService deviceFindService,
            ApplicationBehavior appBehavior,
            ApplicationDataModel appDataModel,
            AudioEditorStateModel audioEditorStateModel,
            UndoManager undoManager,
            IDialogService dialogService,
            IDmmUpdateService dmmUpdate )
        {
            _project = project;
            _stateModel = stateModel;
            RecentOpenedProjectPaths = appDataModel.RecentOpenedProjectPaths;
            Title = new ReactiveProperty<string>{Value = "Digital Microphone Manager"};

            // Runs on a worker thread and is not awaited, so the constructor returns before the
            // behavior file is read and the firmware table is built.
            Task.Run(async () =>
            {
                await appBehavior.ReadFromFile();
                ParametricCompatibleFWverTable.CreateTable();
            });

            //ステートマシンの接続

            AppState = _stateModel.ContextualPanelState.ToReadOnlyReactiveProperty(CtxPanelState.DeviceList)
                .AddTo(Disposable);
            DeviceTabState = _stateModel.DeviceTabState.ToReadOnlyReactiveProperty(Enums.DeviceTabState.Beam)
                .AddTo(Disposable);
                
            // Maps the current selection to a flag that starts false.
            IsDeviceSelected = _stateModel.CurrentSelectedDevice
                .Select(x => x != null)
                .ToReadOnlyReactiveProperty(false)
                .AddTo(Disposable);
            // Shows the dialog backdrop while a dialog is open; it starts Visible until
            // IsDialogOpening first emits.
            IsDialogBackgroundImageVisible = _stateModel.IsDialogOpening
                .Select(x => x ? Visibility.Visible : Visibility.Collapsed)
                .ToReactiveProperty(Visibility.Visible).AddTo(Disposable);

            ViewRefreshCounter = _stateModel.ViewRefreshCounter.ToReadOnlyReactiveProperty(0).AddTo(Disposable);

            //チャンネルコピー関連
            AudioChCopyPasteSectionVisibility = audioEditorStateModel.IsChannelCopyMode
                .Select(x => x ? Visibility.Visible : Visibility.Collapsed)
                .ToReactiveProperty(Visibility.Visible).AddTo(Disposable);

            // Applies the pending channel copy to the device selected on the global
            // EditorStateModel.Instance; if no instance or device exists, nothing is copied, but
            // copy mode is still switched off.
            AudioChPasteCommand.Subscribe(() =>
            {
                EditorStateModel.Instance?.CurrentSelectedDevice.Value?.DoAudioChCopy(audioEditorStateModel);
                audioEditorStateModel.IsChannelCopyMode.Value = false;
                
            }).AddTo(Disposable);

            // Leaves copy mode without touching any device.
            AudioChCopyCancelCommand.Subscribe(() =>
            {
                audioEditorStateModel.IsChannelCopyMode.Value = false;
            }).AddTo(Disposable);
            
            //コマンド レスポンス 
            ContentRenderedCommand.Subscribe(async x =>
            {
                //UIローこ銅とウィンドウ選択選択
                await StartOrProject(stateModel, project, dataMan, dialogService, deviceFindService);
                
            }).AddTo(Disposable);
            
            // Runs when a new project is requested; the wait loop keeps the save prompt from
            // opening over another dialog.
            NewProjectCommand.Subscribe(async skipDialog =>
            {
                // Polls every 50 ms until the open dialog closes.
                while (stateModel.IsDialogOpening.Value)
                {
                    await Task.Delay(50);
                }
                //確認「変更内容を保存しますか」
                if (project.IsDirty.Value)
                {
                    // None or Cancel aborts, Yes saves and aborts if the save fails, and any other
                    // answer goes on and discards the changes. The answer is also stored on the
                    // global instance as NewProjectResult.
                    var ocResult = DmmMessageDialog.Show(DmmDialogMessage.OpenProjectWithoutSaving);
                    var global = EditorStateModel.Instance;
                    if (global != null) global.NewProjectResult = ocResult;
                    switch (ocResult)
                    {
                        case MessageBoxResult.None:
                        case MessageBoxResult.Cancel: return;
                        case MessageBoxResult.Yes:
                            if (!DoSave(project, stateModel))
                                return;
                            break;
                    }
                }
                await CreateNewProject(dialogService, project, stateModel, true, skipDialog ?? false);
                // Cleared after creation so the new project has no file; the next Save passes null
                // to DoSerialize.
                stateModel.CurrentProjectFilePath.Value = null;

                //ダーティフラグは CreateNewProject() で消去される
            }).AddTo(Disposable);

            // The recent-file list is updated only after a save that succeeded and left a path.
            SaveCommand.Subscribe(() =>
            {
                if (DoSave(project, stateModel))
                {
                    //アプリケーション情報に記録
                    if (stateModel.CurrentProjectFilePath.Value != null)
                        appDataModel.RegisterRecentOpenedFile(stateModel.CurrentProjectFilePath.Value);
                }

            }).AddTo(Disposable);

            // DoSerialize(null) returns the chosen path, or null, in which case the previous path
            // is kept.
            SaveAsCommand.Subscribe(() =>
            {
                //project 内のドキュメント保存パスを更新し、 EditorState に登録する。
                stateModel.CurrentProjectFilePath.Value = project.DoSerialize(null) ?? stateModel.CurrentProjectFilePath.Value;

                //アプリケーション情報に記録
                if (stateModel.CurrentProjectFilePath.Value != null)
                {
                    appDataModel.RegisterRecentOpenedFile(stateModel.CurrentProjectFilePath.Value);
                    project.IsDirty.Value = false;
                }

            }).AddTo(Disposable);

            // Loads a project from the given path, or from a file picked in a dialog.
            LoadCommand.Subscribe(async (path) =>
            {
                //確認「変更内容を保存しますか」
                if (project.IsDirty.Value)
                {
                    var ocResult = DmmMessageDialog.Show(DmmDialogMessage.OpenProjectWithoutSaving);
                    switch (ocResult)
                    {
                        case MessageBoxResult.None:
                        case MessageBoxResult.Cancel:
                            return;
                        case MessageBoxResult.Yes:
                            if (!DoSave(project, stateModel))
                                return;
                            break;
                    }
                }
                
                // The joined filter is "DMM Project Files(*.dmmproj)|*.dmmproj", the display name
                // and pattern pair the open dialog expects.
                path ??= DmmFile.ShowOpenFileDialog(string.Join('|', "DMM Project Files(*.dmmproj)", "*.dmmproj"));
                if (path == null)
                {
                    return;
                }

                //他のプロジェクト
                foreach (var x in project.ZALNENIXDataList) await x.DisconnectDevice(false);

                //プロジェクトのデシリアライズ --ServiceLocator経由で行われる
                //プロジェクトが選択され、正しくデシリアライズが完了した場合はファイルパスが
                //受領される
                var newPath = project.DoDeserialize(path);
                // Devices were already disconnected above, so a null result here leaves the
                // project's devices disconnected.
                if (newPath == null) //何も選択しなかった場合など
                {
                    return;
                }

                //最初の一巡目に遷移
                stateModel.CurrentProjectFilePath.Value = newPath;
                //アプリケーション情報に記録
                appDataModel.RegisterRecentOpenedFile(newPath);
                //プロジェクトダーティフラグのクリア
                project.IsDirty.Value = false;

                // Clearing history and taking a fresh snapshot makes the loaded project the undo
                // baseline, so undo cannot step back into the previous project.
                undoManager.Clear();
                undoManager.TakeSnapshot();

                // Reconnects only after the path and dirty flag are set for the loaded file.
                await project.ReconnectAllDevice();
                


            }).AddTo(Disposable);

            // After the save prompt, tears down the current project and opens the create-project
            // dialog.
            CloseCommand.Subscribe(() =>
            {
                //変更の保存確認
                if (project.IsDirty.Value)
                {
                    var ocResult = DmmMessageDialog.Show(DmmDialogMessage.CloseProjectWithoutSaving);
                    switch (ocResult)
                    {
                        case MessageBoxResult.None:
                        case MessageBoxResult.Cancel:
                            return;
                        case MessageBoxResult.Yes:
                            if (!DoSave(project, stateModel))
                                return;
                            break;
                    }
                }

                // The room editor is emptied before its devices are removed.
                EraseRoomEditorRequest.GetEvent<PubSubEvent>().Publish();

                //変更の保存確認が済んだら、すぐデバイスを切断
                foreach (var x in project.ZALNENIXDataList) Task.Run(() => x.DisconnectDevice(false));
                // Each disconnect task holds its own device reference, so clearing the list right
                // away does not stop those disconnects.
                project.ZALNENIXDataList.Clear();

                // project を初期化・完了後に新規作成ダイアログを開く
                stateModel.UpdateDeviceSelection(null);
                // Resets beam edit mode, tab and file path to their starting values before a new
                // project is created.
                stateModel.CurrentBeamEditMode.Value = BeamEditMode.Neutral;
                stateModel.DeviceTabState.Value = Enums.DeviceTabState.Beam;
                stateModel.CurrentProjectFilePath.Value = null;

                // skipDialog is false here, so CreateProjectDialog is shown.
                this.CreateNewProject(dialogService, project, stateModel, false, false);

            }).AddTo(Disposable);

            // Publishes only the close request and leaves the save prompt to whatever handles the
            // window closing.
            ExitCommand.Subscribe(() =>
            {
                CloseWindowRequest.GetEvent<PubSubEvent>().Publish();
            }).AddTo(Disposable);

            // Opens a start window resolved from the container before this window is asked to
            // close.
            ReturnToStartWindowCommand.Subscribe(() =>
            {
                var startwin = ContainerLocator.Container.Resolve<StartMenuWindow>();
                startwin.Show();
                foreach (var x in project.ZALNENIXDataList) Task.Run(() => x.DisconnectDevice(false));
                project.ZALNENIXDataList.Clear();
                // Clearing the flag means WindowClosing finds nothing to confirm if it runs for
                // this close.
                project.IsDirty.Value = false;
                stateModel.CurrentProjectFilePath.Value = null;
                CloseWindowRequest.GetEvent<PubSubEvent>().Publish();

            }).AddTo(Disposable);

            // Order decides what Delete removes: a selected beam area first, then a selected
            // device; a selected speaker takes no action.
            DeleteKeyCommand.Subscribe(async () =>
            {
                if (stateModel.CurrentSelectedBeamArea.Value != null)
                {
                    //ビームエリア削除
                    var ocResult = DmmMessageDialog.Show(DmmDialogMessage.TryToDeleteZone);
                    // Only OK removes the zone, so any other dialog result keeps it.
                    if (ocResult == MessageBoxResult.OK)
                        await stateModel.CurrentSelectedDevice.Value.CurrentPresetData.Value.BeamSettings.Value.RemoveSelectingArea();
                }
                else if (stateModel.CurrentSelectedDevice.Value != null)
                {
                    //選択中デバイスの削除
                    var ocResult = DmmMessageDialog.Show(DmmDialogMessage.TryToDeleteDevice);
                    // The device is removed only when the dialog returns OK.
                    if (ocResult == MessageBoxResult.OK)
                        await project.RemoveSelectedZALNENIXDevice();
                }
                else if (stateModel.CurrentSelectedSpeaker.Value != null)
                {
                    //なにもしない
                }
            }).AddTo(Disposable);

            // Escape only resets beam editing to Neutral.
            EscapeKeyCommand.Subscribe(() =>
            {
                stateModel.CurrentBeamEditMode.Value = BeamEditMode.Neutral;
            }).AddTo(Disposable);
            
            // UseShellExecute lets the operating system open the help URL with its default
            // handler.
            F1KeyCommand.Subscribe(() => Process.Start(new ProcessStartInfo(new ApplicationInfo().HelpUrl) { UseShellExecute = true })).AddTo(Disposable);
            // メニューから名前で開くダイアログ (AboutDialog, AppSettingsDialog)
            ShowDialogCommand.Subscribe(name => dialogService.ShowDialog(name, null, _ => { })).AddTo(Disposable);
            
            // Undo/Redo関連
            UndoCommand.Subscribe(undoManager.ExecuteUndo).AddTo(Disposable);
            // Undo and redo go straight to the injected UndoManager.
            RedoCommand.Subscribe(undoManager.ExecuteRedo).AddTo(Disposable);
        }
        
        //新規プロジェクト作成
        async Task CreateNewProject( IDialogService dialogService,
            ProjectDataModel projectModel, EditorStateModel stateModel , bool fromUi, bool skipDialog )
        {

            //カレントの選択状態を解除
            stateModel.UpdateDeviceSelection(null);
            
            // Clears the current room editor before a new one is requested.
            EraseRoomEditorRequest.GetEvent<PubSubEvent>().Publish();
            

            // skipDialog resets every project setting on a worker thread; CallRoomEditor then
            // moves back to the UI thread through the Dispatcher.
            if (skipDialog)
            {
                await Task.Run(async () =>
                {
                    projectModel.ResetProjectAllSettingsToDefault();
                    await CallRoomEditor(projectModel, stateModel);
                });
            }
            else
            {
                // The callback does not look at the dialog result, so the room settings and
                // project are reset however the dialog closes.
                dialogService.ShowDialog(nameof(CreateProjectDialog), null, async (r) =>
                {
                    await projectModel.ResetRoomSettingAndProjectToDefault();
                    await CallRoomEditor(projectModel, stateModel);
                });
            }
        }
        
        /// <summary>
        /// Rebuilds the room editor for a new project on the UI thread and sets a fresh undo
        /// baseline.
        /// </summary>
        async Task CallRoomEditor(ProjectDataModel projectModel, EditorStateModel stateModel)
        {
            //creating new project = 新規ルーム構築
            var isNewProject = true;
            // Invoke returns the Task from the async lambda, and awaiting it waits for the whole
            // sequence, including the delay.
            await Application.Current.Dispatcher.Invoke(async () =>
            {
                // The true argument marks the editor as built for a new project.
                CreateRoomEditorRequest.GetEvent<PubSubEvent<bool>>().Publish(isNewProject);
                //新規の Room Editor に関するスレッドが暴走しないように状態をリセット
                stateModel.DeviceTabState.Value = Enums.DeviceTabState.Beam;
                // After the 30 ms pause, the snapshot is taken of the rebuilt editor, not the old
                // one.
                await Task.Delay(30); //エディターが再構築されるまで遅延
                UndoManager.Instance?.Clear();
                UndoManager.Instance?.TakeSnapshot();
            });
        }

        /// <summary>
        /// Window-closing handler: setting e.Cancel keeps the window open when the user cancels or
        /// the save fails.
        /// </summary>
        public void WindowClosing(object sender, CancelEventArgs e)
        {
            //確認「変更内容を保存しますか」
            if (_project.IsDirty.Value)
            {
                // None or Cancel keeps the window open, Yes needs a successful save, and any other
                // answer closes without saving.
                var ocResult = DmmMessageDialog.Show(DmmDialogMessage.CloseProjectWithoutSaving);
                switch (ocResult)
                {
                    case MessageBoxResult.None:
                    case MessageBoxResult.Cancel:
                        e.Cancel = true;
                        return;
                    case MessageBoxResult.Yes:
                        if (!DoSave(_project, _stateModel))
                        {
                            e.Cancel = true;
                            return;
                        }
                            
                        break;
                }
            }
        
            //デバイスの切断
            foreach (var device in _project.ZALNENIXDataList) Task.Run(() => device.DisconnectDevice(false));
        }
        


            /// <summary>
            /// Static helper shared by every save path. It returns true only when DoSerialize
            /// returns a path, and clears IsDirty only then. Example: with the path "a.dmmproj", a
            /// null result keeps "a.dmmproj", leaves IsDirty unchanged and returns false. A
            /// non-null result replaces the stored path.
            /// </summary>
            static bool DoSave(ProjectDataModel project, EditorStateModel stateModel)
            {
                var path = stateModel.CurrentProjectFilePath.Value;
                //Projectをシリアライズし、EditorStateから持っているドキュメントパスを取得
                var res = project.DoSerialize(path);

                var succeeded = (res != null);

                //更新後のパスを登録する
                stateModel.CurrentProjectFilePath.Value = res ?? path;

                if (succeeded) project.IsDirty.Value = false;

                return succeeded;
            }

                    /// <summary>
                    /// Picks the first action from DataManager.StartMode; each branch that does not
                    /// throw ends with the room edit control visible.
                    /// </summary>
                    async Task StartOrProject(EditorStateModel stateModel, ProjectDataModel project,
            DataManager dataMan, IDialogService dialogService, DeviceFindService deviceFindService)
        {
            switch (dataMan.StartMode)
            {
                //新規作成
                case StartMode.CreateNewProject:
                {
                    await CreateNewProject(dialogService, project, stateModel, false, false);
                    break;
                }

                //プロジェクトの読み込み
                case StartMode.OpenProject:
                {
                    // A null result means no project was loaded, and the start window is shown
                    // again.
                    var res = _project.DoDeserialize(dataMan.StartingProject);
                    if (res == null) // 選択しなかった場合
                    {
                        ReturnToStartWindowCommand.Execute(); //Default Start
                    }
                    else
                    {
                        stateModel.CurrentProjectFilePath.Value = res;
                        project.IsDirty.Value = false;
                    }

                    // Runs after either outcome of the load above.
                    await project.ReconnectAllDevice();
                    break;
                }
                //新規にデバイスへ接続（editBeam には飛ぶ）
                case StartMode.ConnectDevice:
                {
                    // AddDevice returns once the dialog is requested; the devices are added in its
                    // callback.
                    this.AddDevice(dialogService, deviceFindService, project);
                    break;
                }
                default:
                {
                    // Any StartMode outside the three handled values throws.
                    throw new ArgumentOutOfRangeException();
                }
            }
            this.IsRoomEditControlVisible.Value = Visibility.Visible;
        }
        
        /// <summary>
        /// Adds devices chosen in the online-device dialog to the project. An OK result clears the
        /// room editor, shows CreateProjectDialog and then adds the chosen devices. Any other
        /// result prunes the search list and goes back to the start window.
        /// </summary>
        void AddDevice(IDialogService dialogService, DeviceFindService deviceFindService, ProjectDataModel project)
        {
            dialogService.ShowDialog(nameof(AddOnlineDeviceDialog), null, async r =>
            {
                if (r.Result == ButtonResult.OK)
                {
                    EraseRoomEditorRequest.GetEvent<PubSubEvent>().Publish(); //視界に入ると厄介なので空にしておく
                    dialogService.ShowDialog(nameof(CreateProjectDialog), null, (_) =>
                    {
                        var isNewProject = false;
                        // false marks the editor as built around added devices, not a new project.
                        CreateRoomEditorRequest.GetEvent<PubSubEvent<bool>>().Publish(isNewProject);
                    });

                    //ダイアログから受領したものをProjectModelに追加して開始する
                    
                    //スタンドアロンモード ＝ IPアドレス指定で追加
                    if (AddOnlineDeviceDialogViewModel.SearchByIpChecked.Value)
                    {
                        // In IP mode, "SelectedDevices" holds one IPAddress, which is matched
                        // against the found network devices.
                        IPAddress ipaddress = r.Parameters.GetValue<IPAddress>("SelectedDevices");
                        var dev = deviceFindService.NetworkDevices.FirstOrDefault(ip =>
                            ip.IPAddress.Value.Equals(ipaddress));
                        await project.AddZALNENIXDeviceToScreenCenter(dev.ModelType.Value, dev);
                    }
                    else
                    {
                        // Otherwise the same key holds the selected list entries, each carrying
                        // its network service.
                        IEnumerable<OnlineDeviceListElementViewModel> selectedDevices =
                            r.Parameters.GetValue<IEnumerable<OnlineDeviceListElementViewModel>>("SelectedDevices");
                        // Devices are added one at a time, each awaited before the next.
                        foreach (var selectedDevice in selectedDevices)
                        {
                            await project.AddZALNENIXDeviceToScreenCenter(selectedDevice.NetworkService.ModelType.Value,
                                selectedDevice.NetworkService);
                        }
                    }
                    // Prunes search results that were not connected once the additions finish.
                    deviceFindService.RemoveUnconnectedDevices();

                }
                //キャンセルの場合
                else
                {
                    deviceFindService.RemoveUnconnectedDevices();
                    this.ReturnToStartWindowCommand.Execute(); 
                }

            });
        }
        

    }
}

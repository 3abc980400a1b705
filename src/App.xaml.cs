/*
 * Starts the application as a Prism shell and picks its first window. The Startup handler tries to
 * take a named mutex without waiting, and CreateShell uses that result to report a second running
 * copy. A launch argument ending in .dmmproj opens MainWindow with the project path stored on
 * DataManager; otherwise saved application settings choose between MainWindow and StartMenuWindow.
 * A background task records whether the running version is the latest, and the Exit handler
 * releases the mutex only when this copy holds it.
 */
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.Network;
using DigitalMicrophoneManager.Models.SettingParameters;
using DigitalMicrophoneManager.Models.State;
using DigitalMicrophoneManager.Models.Undo;
using DigitalMicrophoneManager.Models.ZALNENIX;
using DigitalMicrophoneManager.ViewModels;
using DigitalMicrophoneManager.Models.Update;
using DigitalMicrophoneManager.Resources;
using DigitalMicrophoneManager.Views;
using Prism.Ioc;
using Prism.Regions;
using Prism.Unity;
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace DigitalMicrophoneManager
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : PrismApplication
    {
        /// <summary>
        /// アプリケーション起動時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ApplicationStartup(object sender, StartupEventArgs e)
        {
            // 「ミューテックス」の初期化
            _hasHandle = mutex.WaitOne(startWaitMs, false);

        }

        /// <summary>
        /// A zero timeout makes WaitOne return at once: true when this process acquired the mutex,
        /// false when another process already owns it.
        /// </summary>
        private const int startWaitMs      = 0;

        /// <summary>
        /// アプリケーション終了時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ApplicationExit(object sender, ExitEventArgs e)
        {
            // 二重起動で起動したアプリケーションは「ミューテックスの後始末」処理を実施しない
            if (_hasHandle)
            {
                // ミューテックスを解放
                mutex.ReleaseMutex();
                // ReleaseMutex must run on the thread that acquired the mutex and before Close
                // disposes the handle; Startup and Exit both run on the UI thread.
                mutex.Close();
            }
        }

        /// <summary>
        /// Named, so every process in the session that opens this name shares it; it is created
        /// unowned, and ownership is taken only by the WaitOne in the Startup handler.
        /// </summary>
        private static Mutex mutex = new Mutex(false, "CeilingMicManager");
        /// <summary>
        /// Stays false until that WaitOne succeeds; CreateShell and the Exit handler both read it,
        /// so the Startup handler must run first.
        /// </summary>
        private static Boolean _hasHandle = false;

        /// <summary>
        /// アプリケーションエントリー
        /// </summary>
        /// <returns></returns>
        protected override Window CreateShell()
        {
            // The handlers are attached here, so an exception thrown before CreateShell runs does
            // not reach them.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledException);
            TaskScheduler.UnobservedTaskException += new EventHandler<UnobservedTaskExceptionEventArgs>(OnUnobservedTaskException);

            if (!_hasHandle)
            {
                // 二重起動時エラー
                DmmMessageDialog.Show(DmmDialogMessage.DoubleLaunchError);
                this.Shutdown();
                return null;
            }

            // Resolved before the branches because the launch-argument branch writes the start
            // mode and project path to it before MainWindow is resolved.
            var dataManager = this.Container.Resolve<DataManager>();

            var dmmUpdate = this.Container.Resolve<IDmmUpdateService>();

            // バージョンチェック処理はアプリ起動に影響を与えない
            Task.Run(() =>
            {
                try
                {
                    if (EditorStateModel.Instance != null)
                    {
                        // Result blocks only this pool thread; a failure comes out wrapped in an
                        // AggregateException and the empty catch drops it, leaving
                        // IsLatestAppVersion as it was.
                        EditorStateModel.Instance.IsLatestAppVersion.Value = dmmUpdate.IsLatestCurrentVersionAsync().Result;
                    }
                }
                catch
                {
                    ;
                }
            });
            // 04-01-09/DERIVE-7/(不具合)[DERIVE-7]文字化けの修正
            // システムのカルチャーが変更された場合、Culture情報を固定値にする対応
            if (System.Globalization.CultureInfo.CurrentCulture.ToString() != "en-US"
                && System.Globalization.CultureInfo.CurrentCulture.ToString() != "en-LR"
                && System.Globalization.CultureInfo.CurrentCulture.ToString() != "my-MM")
            {
                // Any culture other than these three names is replaced for the current thread;
                // under ja-JP, for example, later number and date formatting follows invariant
                // rules.
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            }

            // Index 0 is the executable path, so a file opened from Explorer is at index 1; only
            // the last argument is examined.
            string[] args = Environment.GetCommandLineArgs();

            // 05-02-01-02/CEILING-2/制御を追加
            // エクスプローラからダブルクリックでファイルを開き起動した場合
            if (args.Length >= 2)
            {
                string targetPath = args[args.Length - 1];

                // ignoreCase is true and the null culture means the current culture:
                // "Room.DMMPROJ" matches, while "Room.dmmproj.bak" does not.
                if (targetPath.EndsWith(".dmmproj", true, null))
                {
                    dataManager.StartMode = StartMode.OpenProject;
                    dataManager.StartingProject = targetPath;
                    // Returning here skips loading application data, so the top-menu setting never
                    // applies when a project is opened at launch.
                    return this.Container.Resolve<MainWindow>();
                }
            }

            // CEILING-7 10-01-12-01/スタート画面無効化
            var appData = this.Container.Resolve<ApplicationDataModel>();

            // 04-07-03-25/CEILING-24/想定外のエラーの場合のみ、CreateShellでの処理を許可する
            if (appData.LoadAsync().Result)
            {
                // CEILING-7 10-03-01-01/トップメニューを表示しない場合
                if (!appData.ApplicationConfig.IsShowTopMenu.Value)
                {
                    // Reached only when settings load successfully and the top menu is turned off;
                    // a failed load or IsShowTopMenu set to true falls through to StartMenuWindow.
                    return this.Container.Resolve<MainWindow>();
                }
            }

            // StartMenuWindow表示
            return this.Container.Resolve<StartMenuWindow>();

        }

        /// <summary>
        /// コンテナへの登録 (共有するモデル、ダイアログ、ナビゲーション先のビュー)
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<EditorStateModel>();
            containerRegistry.RegisterSingleton<AudioEditorStateModel>();
            containerRegistry.RegisterSingleton<AudioTempSingleton>();
            containerRegistry.RegisterSingleton<UndoManager>();
            containerRegistry.RegisterSingleton<ApplicationBehavior>();
            containerRegistry.RegisterSingleton<ParametricCompatibleFWverTable>();
            containerRegistry.RegisterSingleton<ProjectDataModel>();
            containerRegistry.RegisterSingleton<DeviceFindService>();
            containerRegistry.RegisterSingleton<ApplicationDataModel>();
            containerRegistry.RegisterSingleton<MarkerPositionProvider>();
            containerRegistry.RegisterSingleton<DataManager>();
            containerRegistry.RegisterSingleton<AppSettingsDialogStateModel>();
            containerRegistry.RegisterSingleton<SettingsAndMaintenanceDialogStateModel>();
            containerRegistry.Register<IATNDDeviceNetworkService, ZALNENIXDeviceNetworkService>();
            containerRegistry.RegisterSingleton<IDmmUpdateService, DmmUpdateService>();

            containerRegistry.RegisterDialogWindow<DmmDialogWindow>();
            containerRegistry.RegisterDialog<MessageBoxDialog, MessageBoxDialogViewModel>();
            containerRegistry.RegisterDialog<CreateProjectDialog, CreateProjectDialogViewModel>();
            containerRegistry.RegisterDialog<AddOnlineDeviceDialog, AddOnlineDeviceDialogViewModel>();
            containerRegistry.RegisterDialog<ConnectToDeviceDialog, ConnectToDeviceDialogViewModel>();
            containerRegistry.RegisterDialog<ChangeToOnlineDialog, ChangeToOnlineDialogViewModel>();
            containerRegistry.RegisterDialog<SyncOnlineDeviceDialog, SyncOnlineDeviceDialogViewModel>();
            containerRegistry.RegisterDialog<LoginDialog, LoginDialogViewModel>();
            containerRegistry.RegisterDialog<PresetSelectWindow, PresetSelectWindowViewModel>();
            containerRegistry.RegisterDialog<DeviceSettingsDialog, DeviceSettingsDialogViewModel>();
            containerRegistry.RegisterDialog<AppSettingsDialog, AppSettingsDialogViewModel>();
            containerRegistry.RegisterDialog<AboutDialog, AboutDialogViewModel>();

            foreach (var view in new[]
            {
                // ToolbarRegion, RoomEditControlRegion, DeviceToolbarRegion
                typeof(ToolbarControl), typeof(BeamMenuToolbarControl), typeof(RoomEditControl), typeof(AudioMainAreaControl),
                typeof(DeviceToolbarControl), typeof(CameraToolbarControl),
                // ContextualPanelRegion
                typeof(DeviceListControl), typeof(GridSettingsControl), typeof(PlanImageSettingsControl), typeof(SpeakerSettingsControl),
                typeof(RoomSettingsControl), typeof(DynamicAreaPanelControl), typeof(SeparateChannelPanelControl),
                typeof(ExclusionAreaPanelControl), typeof(MicInformationPanelControl), typeof(CameraAreaPanelControl),
                typeof(AudioContextualPanelControl),
                // AudioChannelDetailRegion
                typeof(AudioBlankRegionControl), typeof(AudioEQRegionControl), typeof(AudioAGCRegionControl), typeof(AudioGainShareRegionControl),
                typeof(AudioAECRegionControl), typeof(AudioNCRegionControl), typeof(AudioVoiceLiftRegionControl),
                // SystemSettingsPanelRegion
                typeof(DeviceGeneralSettingsPanel), typeof(DeviceNetworkSettingsPanel), typeof(DeviceUserAccessSettingsPanel),
                typeof(DeviceAudioSettingsPanel), typeof(DeviceLEDSettingsPanel), typeof(DeviceIrRemoteControllerSettingsPanel),
                typeof(DeviceUtilitiesSettingsPanel), typeof(DevicePresetsSettingsPanel), typeof(DeviceCameraGeneralSettingsPanel),
                typeof(DeviceLoggingSettingsPanel), typeof(DeviceSystemInfoSettingsPanel),
                // AppSettingsPanelRegion
                typeof(AppGeneralSettingsPanel), typeof(BeamLibrarySettingsPanel), typeof(EQLibrarySettingsPanel),
            })
            {
                containerRegistry.Register(typeof(object), view, view.Name);
            }
        }

        /// <summary>
        /// デフォルトのリージョンビヘイビアーを設定します。
        /// </summary>
        /// <param name="regionBehaviors"></param>
        /// <remarks>
        /// リージョン内からリージョンを削除（IRegionManager.Regions.Remove(...)）した際、
        /// 対象となっていたリージョン内でBindされていたViewModelに対してIDisposableを実装しているか判定し、
        /// 実装していた場合Dispose()を呼びます。
        /// </remarks>
        protected override void ConfigureDefaultRegionBehaviors(IRegionBehaviorFactory regionBehaviors)
        {
            // 分離時にDispose()する
            regionBehaviors.AddIfMissing("DisposeBehavior", typeof(DisposeBehavior));

            // AddIfMissing leaves an existing "DisposeBehavior" registration in place, and the
            // base call then adds Prism's default behaviours.
            base.ConfigureDefaultRegionBehaviors(regionBehaviors);
        }
        #region StackTraceでエラー情報を収集するイベントハンドラ

        /// <summary>
        /// スタックトレースでエラー情報を収集する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object; a thrown value that is not an Exception becomes
            // null here and is not shown.
            Exception ex = e.ExceptionObject as Exception;

            if (ex != null)
            {
                // Shows the message and stack trace in a plain MessageBox; this event cannot stop
                // the runtime from ending the process afterwards.
                MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            }

        }

        /// <summary>
        /// スタックトレースでエラー情報を収集する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
        }
        #endregion
    }
}

/*
 * Runs the start menu window. Three commands store a start mode on the shared DataManager, open
 * the main window and then close this menu. Closing publishes a plain PubSubEvent on this view
 * model's own EventAggregator and then saves the application data. The update command downloads
 * the latest version and installs it after the user confirms. An update notice and the update
 * button follow the editor state's latest-version flag. The "do not display" checkbox is an
 * inverted two-way mirror of the show-top-menu setting.
 */
using System;
using System.Windows;

using Prism.Events;
using Prism.Ioc;
using Prism.Regions;

using Reactive.Bindings;

using Reactive.Bindings.Extensions;

using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.Update;
using DigitalMicrophoneManager.Resources;
using DigitalMicrophoneManager.Views;

namespace DigitalMicrophoneManager.ViewModels;

/// <summary>
/// Digital Microphone Manager の 起動メニューウィンドウ用ViewModelです。
/// </summary>
public class StartMenuWindowViewModel : ViewModelBase
{
    /// <summary>
    /// 起動メニュー画面のためのイベントアグリゲータ
    /// </summary>
    public EventAggregator CloseWindowRequest { get; } = new EventAggregator();

    /// <summary>
    /// 使用を終了させるためのコマンド
    /// </summary>
    public ReactiveCommand CloseWindowCommand { get; } = new ReactiveCommand();

    /// <summary>
    /// 新規作成コマンド
    /// </summary>
    public ReactiveCommand CreateNewProjectCommand { get; } = new ReactiveCommand();

    /// <summary>
    /// プロジェクトファイルを開く 起動
    /// </summary>
    public ReactiveCommand OpenProjectCommand { get; } = new ReactiveCommand();

    /// <summary>
    /// オンライン装置コマンド
    /// </summary>
    public ReactiveCommand ConnectOnlineDeviceCommand { get; } = new ReactiveCommand();
    /// <summary>
    /// アプリケーションアップデートコマンド
    /// </summary>
    public ReactiveCommand ApplicationUpdateCommand { get; } = new ReactiveCommand();

    /// <summary> アプリケーションのアップデート情報テキスト </summary>
    public ReactiveProperty<string> AppUpdateInfoText { get; set; } = new ReactiveProperty<string>("", mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);

    /// <summary> アップデート開始ボタンの表示・非表示 </summary>
    public ReactiveProperty<Visibility> StartUpdateVisibility { get; set; } = new ReactiveProperty<Visibility>();

    /// <summary> アプリケーション名のプロパティ</summary>
    public string ApplicationName { get; }

    /// <summary>
    /// アプリケーション起動時にこの画面を表示したくない場合はチェックを入れます
    /// </summary>
    public ReactiveProperty<bool> IsDoNotDisplayThisDialogChecked { get; }


    /// <summary>
    /// Digital Microphone Manager の起動メニューウィンドウを操作するViewModelです。
    /// </summary>
    /// <param name="regionManger">画面を表示するために必要なインターフェース</param>
    /// <param name="dataMan">データ管理クラスのインターフェース</param>
    /// <param name="appInfo"></param>
    /// <param name="appDataModel"></param>
    /// <param name="dmmUpdate"></param>
    public StartMenuWindowViewModel(IRegionManager regionManger, DataManager dataMan, ApplicationInfo appInfo, ApplicationDataModel appDataModel, IDmmUpdateService dmmUpdate)
    {
        ApplicationName = appInfo.ApplicationName;

        EditorStateModel editorStateModel = EditorStateModel.Instance;

        // The update notice is wired only when the singleton exists. Otherwise AppUpdateInfoText
        // stays empty and StartUpdateVisibility keeps default(Visibility), which is Visible.
        if (editorStateModel != null)
        {
            // アプリケーションの最新アップデートバージョンを取得する
            editorStateModel.IsLatestAppVersion
                .Subscribe((isLatest) =>
                {
                    // When isLatest is false, the text becomes "Software Update Available." and
                    // the update button is Visible. When it is true, the text is empty and the
                    // button is Collapsed.
                    AppUpdateInfoText.Value = isLatest ? "" : "Software Update Available.";
                    StartUpdateVisibility.Value = isLatest ? Visibility.Collapsed : Visibility.Visible;
                })
                .AddTo(Disposable);
        }

        // Both directions are negated. An IsShowTopMenu value of true shows as an unchecked box,
        // and checking the box writes false back to the setting.
        IsDoNotDisplayThisDialogChecked = appDataModel.ApplicationConfig.IsShowTopMenu
                    .ToReactivePropertyAsSynchronized(p => p.Value, x => !x, x => !x)
                    .AddTo(Disposable);

        // The close event is published before the save is awaited, so the view gets the close
        // request while the save is still running. The command runs an async lambda, so callers of
        // Execute do not wait for the save to finish.
        CloseWindowCommand.Subscribe(async () =>
        {
            //　画面アニメーション・完了
            CloseWindowRequest.GetEvent<PubSubEvent>().Publish();

            // クローズ時に最終アプリケーション設定を記録して保存する
            await appDataModel.Save();
        });

        // 起動メニューから新規プロジェクト作成が選ばれた場合
        CreateNewProjectCommand.Subscribe(() =>
        {
            OpenMainWindow(StartMode.CreateNewProject, dataMan);
        });

        // 起動メニューからプロジェクトファイルを [開く]が選ばれた場合
        OpenProjectCommand.Subscribe(() =>
        {
            OpenMainWindow(StartMode.OpenProject, dataMan);
        });

        // 起動メニューから [オンライン装置を接続]が選ばれた場合
        ConnectOnlineDeviceCommand.Subscribe(() =>
        {
            OpenMainWindow(StartMode.ConnectDevice, dataMan);
        });

        // 起動メニューから [アプリケーションアップデート]が選ばれた場合
        ApplicationUpdateCommand.Subscribe(() =>
        {
            // Installation needs both a successful download and a confirmation. A failed download
            // only shows an error and leaves the menu open.
            if (dmmUpdate.DownloadLatestVersion())
            {
                var result = DmmMessageDialog.Show(DmmDialogMessage.UpdateConfirmMessage);

                // Only Cancel stops here. Any other answer, such as OK, goes on to install.
                if (result == MessageBoxResult.Cancel)
                {
                    return;
                }

                dmmUpdate.InstallLatestVersion();
            }
            else
            {
                DmmMessageDialog.Show(DmmDialogMessage.DownloadFailedError);
            }
        });
    }

    /// <summary>
    /// メイン画面に遷移します
    /// </summary>
    /// <param name="startMode">起動画面メニューで選ばれた起動方法</param>
    /// <param name="dataManager"></param>
    private void OpenMainWindow(StartMode startMode, DataManager dataManager)
    {
        // スタートモードを保存
        dataManager.StartMode = startMode;

        // メインウインドウを開く
        var window = ContainerLocator.Container.Resolve<MainWindow>();
        // The start mode is stored before the main window is resolved and shown. The menu then
        // closes through CloseWindowCommand, the same path a direct close uses, so the application
        // data is also saved when moving to the main window.
        window.Show();

        //　自身を閉じる処理
        CloseWindowCommand.Execute();
    }
}

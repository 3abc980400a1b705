/*
 * Backs the About dialog by showing the running assembly's version, opening the release-note
 * address from the injected application info, and closing the dialog with an OK result.
 */
using DigitalMicrophoneManager.Models;
using Prism.Regions;
using Prism.Services.Dialogs;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Reactive.Linq;
using LiveCharts.Configurations;
using System.Reflection;
using System.Diagnostics;

namespace DigitalMicrophoneManager.ViewModels
{
    public class AboutDialogViewModel : DmmDialogViewModelBase
    {
        public ReactiveCommand ReleaseNoteOpenCommand { get; } = new ReactiveCommand();

        public string VersionString { get; }

        public ReactiveCommand CloseCommand { get; } = new ReactiveCommand();

        public AboutDialogViewModel(ApplicationInfo appInfo)
        {
            var ver = Assembly.GetExecutingAssembly().GetName().Version;
            VersionString = $"Ver. { ver.Major }.{ ver.Minor }.{ ver.Build }";

            ReleaseNoteOpenCommand.Subscribe(() =>
            {
                // UseShellExecute lets the shell open the address with its default handler instead
                // of starting it as an executable.
                Process.Start(new ProcessStartInfo(appInfo.AppReleaseNoteUrl) { UseShellExecute = true });
            });

            CloseCommand.Subscribe(() =>
            {
                OnRequestClose(new DialogResult(ButtonResult.OK));
            }).AddTo(Disposable);
        }
    }
}

/*
 * Static helpers show the Windows Forms open, save and folder dialogs and return the chosen path,
 * or null when the user cancels, so callers test for null instead of a dialog result. The open and
 * save dialogs start on the current user's desktop and set RestoreDirectory so the working
 * directory is put back when they close. An instance only owns a CompositeDisposable, which
 * Dispose releases.
 */
using DigitalMicrophoneManager.Models.Serialize;
using DigitalMicrophoneManager.Resources;
using Newtonsoft.Json;
using Reactive.Bindings;
using System;
using System.IO.Compression;
using System.Reactive.Disposables;
using System.Windows.Forms;

namespace DigitalMicrophoneManager.Models
{
    internal class DmmFile : IDisposable
    {
        internal CompositeDisposable Disposable { get; } = new CompositeDisposable();

        public static string ShowOpenFileDialog(string filter)
        {
            using OpenFileDialog openFileDialog = new()
            {
                InitialDirectory = Environment.ExpandEnvironmentVariables("%userprofile%\\Desktop"),
                RestoreDirectory = true,
                Filter = filter,
            };
            return openFileDialog.ShowDialog() == DialogResult.OK ? openFileDialog.FileName : null;
        }

        /// <summary>
        /// fileName is placed in the name box as a suggestion; the empty default leaves it blank.
        /// </summary>
        public static string ShowSaveFileDialog(string filter, string fileName = "")
        {
            using SaveFileDialog openFileDialog = new()
            {
                InitialDirectory = Environment.ExpandEnvironmentVariables("%userprofile%\\Desktop"),
                RestoreDirectory = true,
                Filter = filter,
                FileName = fileName,
            };
            return openFileDialog.ShowDialog() == DialogResult.OK ? openFileDialog.FileName : null;
        }

        public static string ShowFolderBrowserDialog()
        {
            using FolderBrowserDialog folderBrowserDialog = new();
            return folderBrowserDialog.ShowDialog() == DialogResult.OK ? folderBrowserDialog.SelectedPath : null;
        }

        public void Dispose() => Disposable.Dispose();
    }
}

/*
 * Provides the window that Prism's dialog service shows dialogs in. It makes the application's
 * MainWindow its owner and centers itself over it. Every IDialogWindow member is implemented
 * explicitly and forwards to the matching Window member, so the dialog service can set the
 * content, DataContext and style, subscribe to lifecycle events and show or close the window.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DigitalMicrophoneManager.Views;
using MahApps.Metro.Controls;
using Prism.Services.Dialogs;
using System.Windows.Threading;
using Prism.Mvvm;
using System;

namespace DigitalMicrophoneManager.Views
{
    public class DmmDialogWindow : System.Windows.Window, IDialogWindow
    {
        /// <summary>
        /// Holds the dialog result that is handed back to the caller through IDialogWindow.
        /// </summary>
        public IDialogResult Result { get; set; }

        public DmmDialogWindow()
        {
            // Every open window is scanned, and Owner ends up as the last MainWindow found; if
            // none is open, Owner is left unset.
            var parentWindows = Application.Current.Windows;
            foreach (var x in parentWindows)
            {
                if (x is MainWindow mainWindow)
                {
                    Owner = mainWindow;
                }
            }
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        #region Prism.Services.Dialogs.IDialogWindow の実装

        object IDialogWindow.Content { get => base.Content; set => base.Content = value; }
        void IDialogWindow.Close() => base.Close();

        Window IDialogWindow.Owner { get => base.Owner; set => base.Owner = value; }
        void IDialogWindow.Show() => base.Show();
        bool? IDialogWindow.ShowDialog() => base.ShowDialog();
        object IDialogWindow.DataContext { get => base.DataContext; set => base.DataContext = value; }

        event RoutedEventHandler IDialogWindow.Loaded
        {
            add { base.Loaded += value; }
            remove { base.Loaded -= value; }
        }

        event EventHandler IDialogWindow.Closed
        {
            add { base.Closed += value; }
            remove { base.Closed -= value; }
        }

        event CancelEventHandler IDialogWindow.Closing
        {
            add { base.Closing += value; }
            remove { base.Closing -= value; }
        }

        Style IDialogWindow.Style
        {
            get { return base.Style; }
            set { base.Style = value; }
        }

        #endregion Prism.Services.Dialogs.IDialogWindow の実装
    }
}

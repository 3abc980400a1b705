/*
 * Room settings panel code-behind that owns a CompositeDisposable and releases it when the control
 * is disposed.
 */
using Reactive.Bindings;
using System;
using System.Reactive.Disposables;
using System.Windows;

namespace DigitalMicrophoneManager.Views
{
	/// <summary>
	/// RoomSettingsControl.xaml の相互作用ロジック
	/// </summary>
	public partial class RoomSettingsControl : IDisposable
	{
		/// <summary>
		/// Subscriptions added here live until Dispose is called.
		/// </summary>
		private CompositeDisposable Disposable { get; } = new CompositeDisposable();

		public RoomSettingsControl()
		{
			InitializeComponent();
		}

		public void Dispose()
		{
			// Disposing the CompositeDisposable also disposes anything added to it later.
			Disposable.Dispose();
		}
	}
}

/*
 * Rebinds the microphone information panel each time a different device is selected. It sends
 * colour combo box picks to DeviceColorTypeChangeCommand. The first selection after the box goes
 * empty is swallowed, so the value restored by rebinding is not recorded as an edit.
 */
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.ViewModels;
using System;
using System.Windows.Controls;

namespace DigitalMicrophoneManager.Views
{
	/// <summary>
	/// MicInformationPanelControl.xaml の相互作用ロジック
	/// </summary>
	public partial class MicInformationPanelControl
	{
		public MicInformationPanelControl()
		{
			InitializeComponent();

			if (DataContext is not MicInformationPanelControlViewModel vm)
			{
				return;
			}

			// 現在選択中のマイクが変更されたとき
			vm.CurrentSelectedDevice.Subscribe(x => {
				if (x is null)
				{
					return;
				}
				// コンボボックスの値を保持する上手い方法が見当たらないので,一旦強制的に再描画
				DataContext = null;
				DataContext = vm;
			});

			// The flag is raised by index -1 and cleared by the next selection, which then skips
			// the command.
			bool isUndoRedo = false;
			ColorComboBox.SelectionChanged += (s, e) =>
			{
				if (ColorComboBox.SelectedIndex == -1)
				{
					isUndoRedo = true; // 初期化時のundoフラグが立っちゃう回避用
					return;
				}

				if (!isUndoRedo)
				{
					// Model内のApply*で諸々処理を呼んでいるので，その他の操作のundoが走る
					vm.DeviceColorTypeChangeCommand.Execute(ColorComboBox.SelectedIndex);
				}
				else
				{
					isUndoRedo = false;
				}
			};
		}
	}
}

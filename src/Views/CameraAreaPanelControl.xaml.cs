/*
 * Fills the camera group and preset combo boxes in code and forces the bindings to refresh when a
 * camera area is selected. It also passes the user's picks to the view model's commands. Each
 * combo box has a flag that swallows the first selection after the box goes empty, so restored
 * values are not recorded as new edits. All wiring depends on DataContext already holding the view
 * model once InitializeComponent returns.
 */
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.ViewModels;
using System;

namespace DigitalMicrophoneManager.Views
{
	/// <summary>
	/// CameraAreaPanelControl.xaml の相互作用ロジック
	/// </summary>
	public partial class CameraAreaPanelControl
	{
		public CameraAreaPanelControl()
		{
			InitializeComponent();

			// カメラグループの選択肢の作成
			for (int i = 0; i < ZALNENIXBeamAreaModel.CameraGroupNumberMax; i++)
			{
				// Labels are one-based for display, but SelectedIndex stays zero-based, so "Group
				// 1" is index 0.
				var item = $"Group {i + 1}";
				CameraGroupCB.Items.Add(item);
			}

			// カメラプリセットの選択肢の作成
			for (int i = 0; i < 100; i++)
			{
				// The preset list always has exactly 100 entries, "Preset 1" to "Preset 100".
				var item = $"Preset {i + 1}";
				CameraPresetCB.Items.Add(item);
			}

			// 現在選択中の音声エリアが変更されたとき
			if (DataContext is not CameraAreaPanelControlViewModel vm)
			{
				// Without the view model, the panel gets no subscriptions or SelectionChanged
				// handlers.
				return;
			}
			vm.CurrentArea.Subscribe(x => {
				if (x is null)
				{
					return;
				}
				if (x.AreaType.Value != Enums.AreaType.CameraArea)
				{
					return;
				}
				// コンボボックスの値を保持する上手い方法が見当たらないので,一旦強制的に再描画
				DataContext = null;
				DataContext = vm;
			});

			// Example: clearing DataContext sets the index to -1, which raises the flag. Rebinding
			// then restores index 2, which only clears the flag. A later user pick of 3 executes
			// the command with 3.
			bool isCameraGroupUndoRedo = false;
			CameraGroupCB.SelectionChanged += (s, e) =>
			{
				if (CameraGroupCB.SelectedIndex == -1)
				{
					isCameraGroupUndoRedo = true; // 初期化時のundoフラグが立っちゃう回避用
					return;
				}

				if (!isCameraGroupUndoRedo)
				{
					// Model内のApply*で諸々処理を呼んでいるので，その他の操作のundoが走る
					vm.CameraGroupChangeCommand.Execute(CameraGroupCB.SelectedIndex);
				}
				else
				{
					isCameraGroupUndoRedo = false;
				}
			};

			bool isCameraPresetUndoRedo = false;
			CameraPresetCB.SelectionChanged += (s, e) =>
			{
				if (CameraPresetCB.SelectedIndex == -1)
				{
					isCameraPresetUndoRedo = true; // 初期化時のundoフラグが立っちゃう回避用
					return;
				}

				if (!isCameraPresetUndoRedo)
				{
					// Model内のApply*で諸々処理を呼んでいるので，その他の操作のundoが走る
					vm.CameraPresetChangeCommand.Execute(CameraPresetCB.SelectedIndex);
				}
				else
				{
					isCameraPresetUndoRedo = false;
				}
			};
		}
	}
}

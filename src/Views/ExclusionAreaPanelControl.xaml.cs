/*
 * Rebinds the exclusion-area panel whenever an exclusion area becomes the current area, so that
 * its combo boxes show that area's values.
 */
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.ViewModels;
using System;

namespace DigitalMicrophoneManager.Views
{
	/// <summary>
	/// ExclusionAreaPanelControl.xaml の相互作用ロジック
	/// </summary>
	public partial class ExclusionAreaPanelControl
	{
		public ExclusionAreaPanelControl()
		{
			InitializeComponent();

			if (DataContext is not ExclusionAreaPanelControlViewModel vm)
			{
				return;
			}

			// 現在選択中の音声エリアが変更されたとき
			vm.CurrentArea.Subscribe(x => {
				// Null and non-exclusion selections leave the current bindings untouched.
				if (x is null)
				{
					return;
				}
				if (x.AreaType.Value != Enums.AreaType.ExclusionArea)
				{
					return;
				}
				// コンボボックスの値を保持する上手い方法が見当たらないので,一旦強制的に再描画
				DataContext = null;
				DataContext = vm;
			});
		}
	}
}

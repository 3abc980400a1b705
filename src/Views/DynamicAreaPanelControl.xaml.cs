/*
 * Refreshes the dynamic-area panel's bindings when a dynamic area becomes the current area. It
 * swaps the input gain label for an editable text box. Clicking the label or giving the box
 * keyboard focus shows the box. Losing focus shows the label again.
 */
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.ViewModels;
using System;
using System.Windows;

namespace DigitalMicrophoneManager.Views
{
	/// <summary>
	/// DynamicAreaPanelControl.xaml の相互作用ロジック
	/// </summary>
	public partial class DynamicAreaPanelControl
	{
		public DynamicAreaPanelControl()
		{
			InitializeComponent();

			if (DataContext is not DynamicAreaPanelControlViewModel vm)
			{
				return;
			}

			// 現在選択中の音声エリアが変更されたとき
			vm.CurrentArea.Subscribe(x => {
				// Null and other area types are ignored, so only selecting a dynamic area rebinds
				// this panel.
				if (x is null)
				{
					return;
				}
				if (x.AreaType.Value != AreaType.DynamicArea)
				{
					return;
				}
				// コンボボックスの値を保持する上手い方法が見当たらないので,一旦強制的に再描画
				DataContext = null;
				DataContext = vm;
			});

			InputGainLabel.MouseDown += (o, e) =>
			{
				InputGainLabel.Visibility = System.Windows.Visibility.Hidden;
				InputGainTextBox.Visibility = System.Windows.Visibility.Visible;
				InputGainTextBox.Focus();
				// Marking the click handled stops it from bubbling to parent elements, which could
				// otherwise react to the same click.
				e.Handled = true;
			};
			// This covers focus arriving by keyboard, such as Tab, as well as by the label click.
			InputGainTextBox.GotKeyboardFocus += (o, e) =>
			{
				InputGainLabel.Visibility = System.Windows.Visibility.Hidden;
				InputGainTextBox.Visibility = System.Windows.Visibility.Visible;
			};
			// Hidden keeps the box's layout space, so the label and box can swap without moving
			// nearby controls.
			InputGainTextBox.LostKeyboardFocus += (o, e) =>
			{
				InputGainLabel.Visibility = System.Windows.Visibility.Visible;
				InputGainTextBox.Visibility = System.Windows.Visibility.Hidden;
			};
		}
	}
}

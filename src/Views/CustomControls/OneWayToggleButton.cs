/*
 * Handles a click by raising Click and running the bound command, but never flips IsChecked, so
 * the checked state changes only through the property or its binding.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DigitalMicrophoneManager.Views.CustomControls;

/// <summary>
/// クリックではIsCheckedを変更せず、状態は外から制御するタイプのToggleButton
/// 外からのプロパティバインディング変更によるトグル作用を制限したほうがよい場合はこれを使うとよい
/// </summary>
public class OneWayToggleButton : ToggleButton
{
    protected override void OnClick()
    {
        // ToggleButtonのIsCheckedの状態を直接変更しないように、OnClickイベント、ICommandの実行を制御する

        // OnClickイベント呼出し
        RaiseEvent(new RoutedEventArgs(ClickEvent, this));

        // Commandのbind対応
        if (Command != null && Command.CanExecute(CommandParameter))
        {
            // Runs only when CanExecute allows it with the same parameter.
            Command.Execute(CommandParameter);
        }
    }
}

/*
 * Lets ScrollViewer process a left click, then lets the event keep bubbling to ancestors.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DigitalMicrophoneManager.Views.CustomControls;

/// <summary>
/// マウス左ボタン押下イベントを処理済みにしないScrollViewer
/// </summary>
public class MainAreaScrollViewer : ScrollViewer
{
    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        base.OnMouseLeftButtonDown(e);
        // Must follow the base call, which marks the event handled.
        e.Handled = false;
    }
}

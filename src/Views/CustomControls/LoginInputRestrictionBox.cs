/*
 * Selects all text whenever the box gets keyboard focus, so typing replaces the previous entry.
 */
namespace DigitalMicrophoneManager.Views.CustomControls;

/// <summary>
/// ログイン画面で使うInputRestrictionTextBox
/// InputRestrictionTextBoxから機能拡張してフォーカスが当たった場合にテキストが全選択される動作を追加
/// </summary>
public class LoginInputRestrictionBox : InputRestrictionTextBox
{
    public LoginInputRestrictionBox()
    {
        GotKeyboardFocus +=
            (s, e) => { ((InputRestrictionTextBox)s).SelectAll(); };
    }
}

/*
 * Button sets for message dialogs, from a single OK up to three choices.
 */
namespace DigitalMicrophoneManager.Resources
{
    /// <summary>
    /// メッセージダイアログ画面の操作ボタンタイプ
    /// </summary>
    public enum DmmMessageButtonType
    {
        OK,
        OKCancel,
        YesNo,
        SaveDontSaveCancel,
    }
}

namespace DigitalMicrophoneManager.Resources
{
    /// <summary>
    /// ダイアログ画面操作の命令
    /// </summary>
    public enum DmmDialogCommand
    {
        Close,
    }

    /// <summary>
    /// ダイアログ画面の初期表示
    /// </summary>
    public enum DmmDialogVisibility
    {
        Show,
        Hide,
    }
}

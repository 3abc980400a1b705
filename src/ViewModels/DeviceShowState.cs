namespace DigitalMicrophoneManager.ViewModels
{
    /// <summary>
    /// デバイスの表示状態の種類を表します。
    /// </summary>
    /// <remarks>
    /// 以下の通りに定義します。
    /// Neutral : マウスオーバーしていない かつ 選択されていない
    /// Floating : マウスオーバーしている かつ 選択されていない
    /// Selected : マウスオーバーしていない かつ 選択されている
    /// Undefined : 未定義なとき。どうしてもこの状態を使用したい場合以外は外部から切り替えずにあくまで以下と同じ使い方をすること。
    /// </remarks>
    /// <example>
    /// RaiseTarget_DeviceShowStateChanged(DeviceShowState.Neutral_Neutral)
    /// RaiseTarget_DeviceShowStateChanged(DeviceShowState.Neutral_Floating)
    /// RaiseTarget_DeviceShowStateChanged(DeviceShowState.Neutral_Selected)
    /// RaiseTarget_DeviceShowStateChanged(DeviceShowState.Floating_Neutral)
    /// RaiseTarget_DeviceShowStateChanged(DeviceShowState.Floating_Selected)
    /// RaiseTarget_DeviceShowStateChanged(DeviceShowState.Selected_Neutral)
    /// RaiseTarget_DeviceShowStateChanged(DeviceShowState.Selected_Floating)
    /// </example>
    public enum DeviceShowState
    {
        Neutral_Neutral,
        Neutral_Floating,
        Neutral_Selected,
        Floating_Neutral,
        Floating_Selected,
        Selected_Neutral,
        Selected_Floating,
        /// <summary>
        /// どうしてもこの状態を使用したい場合以外はこのDeviceShowStateに外部から切り替えずにあくまで上の例と同じ使い方をすること。
        /// </summary>
        Undefined
    }
}

using System.Windows;

namespace DigitalMicrophoneManager.Models.SettingParameters
{
    /// <summary>
    /// 設定の非互換性の分析結果
    /// </summary>
    public interface ICompatibilityAnalyzeResult
    {
        /// <summary>
        /// 分析結果Warningがあるかどうか
        /// </summary>
        bool Warning { get; }
        /// <summary>
        /// 分析結果Warningが原因のダイアログ表示
        /// </summary>
        /// <returns>ダイアログのYesNo</returns>
        MessageBoxResult ShowCompatibilityDialog();
    }
}

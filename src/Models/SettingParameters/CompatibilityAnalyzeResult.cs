/*
 * Carries the outcome of one compatibility analysis, and shows the shared out-of-range dialog only
 * when the analysis has set Warning.
 */
using System.Collections.Generic;
using System.Windows;
using DigitalMicrophoneManager.Models.Network;

namespace DigitalMicrophoneManager.Models.SettingParameters;


public class CompatibilityAnalyzeResult : ICompatibilityAnalyzeResult
{
    /// <summary>
    /// アプリ非対応パラメータ
    /// </summary>
    public List<string> OutOfRangeParams { get; set; } = new();
    
    /// <summary>
    /// ファーム非対応互換パラメータ
    /// </summary>
    public bool HasUnsupportedParams { get; set; }
    public bool Warning { get; set; } = false;
    
    /// <summary>
    /// 互換性問題のダイアログ表示
    /// </summary>
    public MessageBoxResult ShowCompatibilityDialog()
    {
        // Warning is set by the analyzer; while it is false no dialog opens and None is returned.
        if (Warning == false)
            return MessageBoxResult.None;
        
        var result = FirmwareAppCompatibilityAnalyzer.ShowCompatibilityDialog(OutOfRangeParams);
        return result;
    }
}

using DigitalMicrophoneManager.Domains;
using System;

namespace DigitalMicrophoneManager
{
    /// <summary>
    /// アプリケーション情報クラス
    /// </summary>
    public class ApplicationInfo
    {
        #region コンストラクタ

        public ApplicationInfo()
        {
        }

        #endregion

        #region フィールド

        public readonly string ApplicationName = "Digital Microphone Manager";

        /// <summary>
        /// Built from three integer components passed to VersionInformation.
        /// </summary>
        public readonly VersionInformation Version = new VersionInformation(0, 0, 1);

        public readonly string Copyright = "© 2022 Sample Vendor Corporation All rights reserved";

        public readonly string HelpUrl = "https://www.vendor.example/document/DigitalMicrophoneManager/Default.html";

        public readonly string AppReleaseNoteUrl = "https://www.vendor.example/document/DigitalMicrophoneManager-RN/Default.html";
        public readonly string FWReleaseNoteUrl = "https://www.vendor.example/document/Firmware-RN/Default.html";
        #endregion
    }
}

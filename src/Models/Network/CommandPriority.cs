namespace DigitalMicrophoneManager.Models.Network
{
   /// <summary>
   /// コマンドの優先度
   /// </summary>
   public enum CommandPriority
   {
      /// <summary>
      /// オーディオレベルメータなどの高頻度で送信する際はLowで送る
      /// </summary>
      High = 0,
      /// <summary>
      /// 終了処理を除くスレッドのブロッキングを避けたい場合はLowを使う
      /// </summary>
      Low,
   }
}

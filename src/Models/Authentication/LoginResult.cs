/*
 * Two outcomes: Cancel is 0 and Success is 1.
 */
namespace DigitalMicrophoneManager.Models.Authentication
{
   /// <summary>
   /// ログイン完了時の処理結果
   /// </summary>
   public enum LoginResult
   {
      Cancel,
      Success,
   }
}

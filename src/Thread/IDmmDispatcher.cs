using System;

namespace DigitalMicrophoneManager.Thread
{
   /// <summary>
   /// App.Current.Dispatcherの代わり
   /// <para>
   /// UnitTestConsoleでUIスレッドを作ろうとすると"StaThread属性"というものを全テストに付ける必要があって不便な上、
   /// Dispatcherを呼ぶと強制的に<see cref="System.Windows.Application"/>が初期化されるため、
   /// そのInitializeComponent()の呼び出しで"Resource識別子が見つからない"と怒られてしまい、テスト用の対応が必要になった
   /// </para>
   /// </summary>
   public interface IDmmDispatcher
   {
      void Invoke(Action callback);
   }
}

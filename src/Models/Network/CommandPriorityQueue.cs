/*
 * A fixed-size, lock-protected FIFO of items tagged with a CommandPriority, where taking an item
 * favors High entries. Enqueue drops the oldest entry once the queue is over its size limit.
 * TryDequeue returns either the head item alone, or the first High-or-other non-Low item together
 * with the Low items queued ahead of it, so that those skipped Low items are not lost. Every
 * member takes the same lock.
 */
using System.Collections.Generic;
using System.Linq;

namespace DigitalMicrophoneManager.Models.Network
{
    /// <summary>
    /// スレッドセーフなキュー
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class CommandPriorityQueue<T> where T : class
    {
        /// <summary>
        /// コマンド格納キューのサイズ
        /// </summary>
        private const int QueueSize = 32;

        /// <summary>
        /// コマンドを格納する
        /// </summary>
        private readonly Queue<(T, CommandPriority)> _innerQueue = new();

        /// <summary>
        /// ロック処理用オブジェクト
        /// </summary>
        private readonly object _lockObject = new object();

        /// <summary>
        /// コマンドをキューの末尾に格納する
        /// </summary>
        /// <param name="item"></param>
        public void Enqueue(T item, CommandPriority commandPriority)
        {
            lock (_lockObject)
            {
                // The check is "more than 32", so the queue settles at 33 entries: the 34th add
                // drops the head first.
                if (_innerQueue.Count > QueueSize)
                {
                    _innerQueue.Dequeue();
                }

                _innerQueue.Enqueue((item, commandPriority));
            }
        }

        /// <summary>
        /// コマンドキューから次のコマンドを取り出す。
        /// コマンドキュー内にHighコマンドが存在する場合はHighコマンドを取り出す。
        /// </summary>
        /// <returns></returns>
        public (T, IEnumerable<T>) TryDequeue()
        {
            lock (_lockObject)
            {
                // An empty queue gives a null item and an empty list, never an exception.
                if (!_innerQueue.TryPeek(out var command))
                {
                    // キューが空の場合
                    return (null, Enumerable.Empty<T>().ToList());
                }

                // If no entry is High, FirstOrDefault returns the default tuple, whose null Item1
                // takes this branch.
                if (_innerQueue.FirstOrDefault(t => t.Item2 == CommandPriority.High).Item1 == null)
                {
                    // キュー内にHigh Priorityなコマンドが無い場合は最初のコマンドを返す
                    return (_innerQueue.Dequeue().Item1, Enumerable.Empty<T>().ToList());
                }

                // High Priorityなコマンドが見つかった場合
                var lowPriorityCommands = new List<T>();
                // Low entries ahead of the first non-Low entry are removed and returned alongside
                // it. For example, [L1, L2, H1, L3] yields (H1, [L1, L2]) and leaves [L3]. A High
                // entry is known to exist, so Peek stops before the queue runs out.
                while (_innerQueue.Peek().Item2 == CommandPriority.Low)
                {
                    lowPriorityCommands.Add(_innerQueue.Dequeue().Item1);
                }

                return (_innerQueue.Dequeue().Item1, lowPriorityCommands);
            }
        }

        public int Count
        {
            get
            {
                lock (_lockObject)
                {
                    return _innerQueue.Count;

                }
            }
        }
    }
}

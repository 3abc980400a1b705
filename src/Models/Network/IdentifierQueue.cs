/*
 * A lock-protected queue of items keyed by an integer identifier, kept in insertion order in an
 * OrderedDictionary. Enqueuing an identifier that is already present replaces its item in place.
 * Dequeue returns and removes the oldest entry.
 */
using System.Collections.Specialized;


namespace DigitalMicrophoneManager.Models.Network;

/// <summary>
/// スレッドセーフな先進先出キュー
/// </summary>
/// <typeparam name="T"></typeparam>
public class IdentifierQueue<T> where T : class
{
    /// <summary>
    /// コマンド格納辞書のサイズ
    /// </summary>
    private readonly int _maxDictSize = 8;

    /// <summary>
    /// ロック処理用オブジェクト
    /// </summary>
    private readonly object _lockObject = new();

    /// <summary>
    /// 内部で保持する辞書
    /// </summary>
    private readonly OrderedDictionary _innerDictionary = new();

    /// <summary>
    /// データを指定のKeyで格納する
    /// </summary>
    /// <param name="item"></param>
    /// <param name="identifier"></param>
    public void Enqueue(T item, int identifier)
    {
        lock (_lockObject)
        {
            // 初期化コマンドは辞書サイズに関係なくKeyを上書きして格納する
            if (identifier == 55934)
            {
                // The cast to object picks the key indexer; a plain int would index by position.
                // This identifier is stored without the size check.
                _innerDictionary[(object)identifier] = item;
                return;
            }
            // With more than 8 entries the oldest is removed before storing, so a new key keeps
            // the count at 9.
            if (_innerDictionary.Count > _maxDictSize)
            {
                _innerDictionary.RemoveAt(0);
                _innerDictionary[(object)identifier] = item;
                return;
            }

            _innerDictionary[(object)identifier] = item;
        }
    }

    public T Dequeue()
    {
        lock (_lockObject)
        {
            if (_innerDictionary.Count == 0)
            {
                return null;
            }

            // Index 0 is the oldest entry still present, and null comes back when the dictionary
            // is empty.
            var item = (T)_innerDictionary[0];
            _innerDictionary.RemoveAt(0);
            return item;
        }
    }

    public int Count
    {
        get
        {
            lock (_lockObject)
            {
                return _innerDictionary.Count;
            }
        }
    }
}

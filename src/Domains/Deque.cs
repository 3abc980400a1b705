/*
 * Fixed-capacity double-ended queue over a circular array, where _offset is the front's physical
 * slot and index 0 is the front. Pushing onto a full deque first drops an item from the opposite
 * end, so the deque never grows.
 */
using System;

namespace DigitalMicrophoneManager.Domains;
public class Deque<T> {
    private int _capacity;
    private T[] _array;
    private int _offset;
    private int _count;

    public Deque(int capacity = 20) {
        _capacity = capacity;
        _array = new T[_capacity];
    }

    /// <summary>
    /// Maps a logical index to its slot with one wrap; for example, capacity 3, offset 2 and index
    /// 2 give 4 − 3 = 1.
    /// </summary>
    private int getIndex(int index) {
        if (index >= _count) {
            throw new IndexOutOfRangeException("Deque Index Out of Range");
        }

        int real_index = index + _offset;
        if (real_index >= _capacity) {
            real_index -= _capacity;
        }

        return real_index;
    }

    // Insert / Delete

    public void PushFront(T item) {
        if (_count == _capacity) {
            PopBack();
        }
        // Moving the front back one slot wraps below zero to the end of the array.
        if (--_offset < 0) {
            _offset += _array.Length;
        }

        _array[_offset] = item;
        ++_count;
    }

    public T PopFront() {
        if (_count == 0) {
            throw new InvalidOperationException("Collection is Empty.");
        }
        --_count;
        var tmp = _array[_offset++];
        if (_offset >= _capacity) {
            _offset -= _capacity;
        }

        return tmp;
    }

    public void PushBack(T item) {
        if (_count == _capacity) {
            PopFront();
        }

        int idx = _count++ + _offset;
        if (idx >= _capacity) {
            idx -= _capacity;
        }

        _array[idx] = item;
    }

    public T PopBack() {
        if (_count == 0) {
            throw new InvalidOperationException("Collection is Empty.");
        }

        var tmp = _array[getIndex(_count - 1)];
        --_count;

        return tmp;
    }

    /// <summary>
    /// Only the counters are reset, and old slots are overwritten by later pushes.
    /// </summary>
    public void Clear() {
        _offset = 0;
        _count = 0;
    }

    // Properties

    public T this[int index] => _array[getIndex(index)];

    public bool IsEmpty => _count == 0;

    public int Count => _count;
}

using System;

namespace Velleza
{
    /// <summary>
    /// Growable list that keeps its items' slots when shrunk, so Add() hands the same objects out
    /// again instead of allocating; also used as a stack through Add(item) and Pop.
    /// </summary>
    public class Bag<T>
    {
        T[] _items;
        int _count;

        public Bag(int capacity)
        {
            _items = new T[capacity];
        }

        /// <summary>
        /// Lowering Count keeps the objects past it for the next Add().
        /// </summary>
        public int Count
        {
            get { return _count; }
            set { _count = value; }
        }

        public T this[int index]
        {
            get { return _items[index]; }
        }

        /// <summary>
        /// The last item, or the default value when the bag is empty.
        /// </summary>
        public T Last
        {
            get { return _count > 0 ? _items[_count - 1] : default; }
        }

        public void Add(T item)
        {
            Grow();
            _items[_count++] = item;
        }

        /// <summary>
        /// Reuses the object left in the next slot, or creates one there.
        /// </summary>
        public T Add()
        {
            Grow();
            if (_items[_count] == null)
                _items[_count] = Activator.CreateInstance<T>();
            return _items[_count++];
        }

        /// <summary>
        /// Removes and returns the last item, or gives the default value when the bag is empty.
        /// </summary>
        public T Pop()
        {
            if (_count == 0) return default;
            var item = _items[--_count];
            _items[_count] = default;
            return item;
        }

        /// <summary>
        /// Empties the bag; release also drops the kept objects, otherwise Add() reuses them.
        /// </summary>
        public void Clear(bool release)
        {
            if (release)
                Array.Clear(_items, 0, _items.Length);
            _count = 0;
        }

        public void TrimEnd(int count)
        {
            _count = Math.Max(0, _count - count);
        }

        void Grow()
        {
            if (_count == _items.Length)
                Array.Resize(ref _items, Math.Max(4, _items.Length * 2));
        }
    }
}

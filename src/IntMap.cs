using System.Collections.Generic;

namespace WallstopStudios.UnityHelpers.Core.DataStructure
{
    /// <summary>
    /// The current int-keyed map: open addressing with linear probing over power-of-two arrays.
    /// A per-slot used flag lets every int, 0 and negatives included, be a key.
    /// </summary>
    public sealed class IntMap<T>
    {
        private const int InitialCapacity = 16;
        private int[] _keys;
        private T[] _values;
        private bool[] _used;
        private int _count;
        // 32 minus log2(Capacity): shifting the mixed key right by this keeps its top bits as
        // the home slot.
        private int _shift;

        public IntMap()
        {
            Allocate(InitialCapacity);
        }

        public int Count
        {
            get { return _count; }
        }

        public int Capacity
        {
            get { return _keys.Length; }
        }

        public bool TrySet(int key, T value)
        {
            int slot = Find(key);
            if (slot >= 0)
            {
                _values[slot] = value;
                return true;
            }
            // Keeps the load at three quarters or less, so every probe run ends at an empty slot.
            if ((_count + 1) * 4 > _keys.Length * 3) Grow();
            Insert(key, value);
            _count++;
            return true;
        }

        public bool TryGet(int key, out T value)
        {
            int slot = Find(key);
            if (slot < 0)
            {
                value = default(T);
                return false;
            }
            value = _values[slot];
            return true;
        }

        public bool Remove(int key, out T value)
        {
            int slot = Find(key);
            if (slot < 0)
            {
                value = default(T);
                return false;
            }
            value = _values[slot];
            int mask = _keys.Length - 1;
            int hole = slot;
            int next = (hole + 1) & mask;
            // Backward-shift deletion: an entry later in the run moves into the hole when the hole
            // lies between its home slot and where it sits, so no tombstones are needed.
            while (_used[next])
            {
                int home = Home(_keys[next]);
                if (((next - home) & mask) >= ((next - hole) & mask))
                {
                    _keys[hole] = _keys[next];
                    _values[hole] = _values[next];
                    hole = next;
                }
                next = (next + 1) & mask;
            }
            _used[hole] = false;
            _values[hole] = default(T);
            _count--;
            return true;
        }

        public Enumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        private int Home(int key)
        {
            // Fibonacci hashing: the odd multiplier carries low and high bits into the top bits,
            // so keys that differ only in high bits (multiples of 1024) still spread out.
            return (int)(unchecked((uint)key * 2654435769u) >> _shift);
        }

        private int Find(int key)
        {
            int mask = _keys.Length - 1;
            int slot = Home(key);
            while (_used[slot])
            {
                if (_keys[slot] == key) return slot;
                slot = (slot + 1) & mask;
            }
            return -1;
        }

        private void Insert(int key, T value)
        {
            int mask = _keys.Length - 1;
            int slot = Home(key);
            while (_used[slot]) slot = (slot + 1) & mask;
            _keys[slot] = key;
            _values[slot] = value;
            _used[slot] = true;
        }

        private void Allocate(int capacity)
        {
            _keys = new int[capacity];
            _values = new T[capacity];
            _used = new bool[capacity];
            _shift = 32;
            for (int size = capacity; size > 1; size >>= 1) _shift--;
        }

        private void Grow()
        {
            int[] keys = _keys;
            T[] values = _values;
            bool[] used = _used;
            Allocate(keys.Length * 2);
            for (int i = 0; i < keys.Length; i++)
            {
                if (used[i]) Insert(keys[i], values[i]);
            }
        }

        /// <summary>
        /// A struct, so Program's foreach loops visit the live slots in array order without
        /// allocating.
        /// </summary>
        public struct Enumerator
        {
            private readonly IntMap<T> _map;
            private int _index;

            internal Enumerator(IntMap<T> map)
            {
                _map = map;
                _index = -1;
            }

            public KeyValuePair<int, T> Current
            {
                get { return new KeyValuePair<int, T>(_map._keys[_index], _map._values[_index]); }
            }

            public bool MoveNext()
            {
                while (++_index < _map._keys.Length)
                {
                    if (_map._used[_index]) return true;
                }
                return false;
            }
        }
    }
}

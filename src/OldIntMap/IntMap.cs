using System.Collections.Generic;

namespace OldIntMap
{
    /// <summary>
    /// The baseline int-keyed map, as it stood before the current one: open addressing with linear
    /// probing from <c>key &amp; (Capacity - 1)</c>, and tombstones for removed slots.
    /// </summary>
    public sealed class IntMap<T>
    {
        private const int InitialCapacity = 16;
        private const byte Empty = 0;
        private const byte Used = 1;
        private const byte Removed = 2;
        private int[] _keys;
        private T[] _values;
        private byte[] _states;
        private int _count;
        // Used plus removed slots; probe runs end only at empty slots, so this is what the load
        // limit counts.
        private int _occupied;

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
            if ((_occupied + 1) * 4 > _keys.Length * 3)
            {
                // Rebuilding drops the tombstones; the capacity doubles only when the live entries
                // alone would pass three quarters, so churn at a steady Count stays at one size.
                Rebuild((_count + 1) * 4 > _keys.Length * 3 ? _keys.Length * 2 : _keys.Length);
            }
            Insert(key, value);
            _count++;
            _occupied++;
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
            _states[slot] = Removed;
            _values[slot] = default(T);
            _count--;
            return true;
        }

        public Enumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        private int Find(int key)
        {
            int mask = _keys.Length - 1;
            int slot = key & mask;
            // Probes past removed slots, since the key may have been placed behind them.
            while (_states[slot] != Empty)
            {
                if (_states[slot] == Used && _keys[slot] == key) return slot;
                slot = (slot + 1) & mask;
            }
            return -1;
        }

        private void Insert(int key, T value)
        {
            int mask = _keys.Length - 1;
            int slot = key & mask;
            while (_states[slot] != Empty) slot = (slot + 1) & mask;
            _keys[slot] = key;
            _values[slot] = value;
            _states[slot] = Used;
        }

        private void Allocate(int capacity)
        {
            _keys = new int[capacity];
            _values = new T[capacity];
            _states = new byte[capacity];
        }

        private void Rebuild(int capacity)
        {
            int[] keys = _keys;
            T[] values = _values;
            byte[] states = _states;
            Allocate(capacity);
            for (int i = 0; i < keys.Length; i++)
            {
                if (states[i] == Used) Insert(keys[i], values[i]);
            }
            _occupied = _count;
        }

        /// <summary>
        /// A struct, so Program's foreach loops visit the used slots in array order without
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
                    if (_map._states[_index] == Used) return true;
                }
                return false;
            }
        }
    }
}

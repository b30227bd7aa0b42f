/*
 * Keeps an int split across two serialized fields, an offset and a remainder, so neither field
 * holds the number itself. The count getter adds them back together. Every write, whether from the
 * constructor, Add, Dec, ++, -- or the int conversion, goes through the count setter, which draws
 * a fresh offset from a shared static table.
 */
namespace Mimenia.SDK.Items
{
    [System.Serializable]
    public struct ProtectedValue
    {
        [UnityEngine.SerializeField]
        private int Value;
        [UnityEngine.SerializeField]
        private sbyte cnt1;

        /// <summary>
        /// Shared by all instances, so each draw depends on every earlier write; it is advanced
        /// before the read, so the first draw uses index 1.
        /// </summary>
        private static int _randomNum = 0;
        private static readonly sbyte[] _randomValues = new sbyte[]
        {        1, -51, 110, 51, 2, 92, 123, 23, 94, 97, 13, -55, -98, 53, 11, -80, -1, 1, 56, 14, -87, 23  };
        private static sbyte random
        {
            get
            {
                _randomNum = (_randomNum + 1) % _randomValues.Length;
                return _randomValues[_randomNum];
            }
        }

        public ProtectedValue(int cnt)
        {
            Value = 0;
            cnt1 = 0;
            count = cnt;
        }

        public int count
        {
            get
            {
                return Value + cnt1;
            }
            set
            {
                // With an offset of 5, a count of 10 stores Value 5, and the getter returns 5 + 5.
                cnt1 = random;
                Value = value - cnt1;
            }
        }

        public void Add(int cnt)
        {
            count += cnt;
        }

        public void Dec(int cnt)
        {
            count -= cnt;
        }

        /// <summary>
        /// Changes the parameter's by-value copy and returns it, so x++ takes effect only through
        /// the reassignment that C# performs.
        /// </summary>
        public static ProtectedValue operator ++(ProtectedValue _value)
        {
            _value.count += 1;
            return _value;
        }

        public static ProtectedValue operator --(ProtectedValue _value)
        {
            _value.count -= 1;
            return _value;
        }

        public static implicit operator int(ProtectedValue _value)
        {
            return _value.count;
        }

        public static implicit operator ProtectedValue(int _value)
        {
            return new ProtectedValue(_value);
        }

        public override string ToString()
        {
            return count.ToString();
        }
    }
}

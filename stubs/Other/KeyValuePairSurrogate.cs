// Stand-in for protobuf-net's KeyValuePairSurrogate (used by the generated serializers): a KeyValuePair with settable Key and Value.
using System.Collections.Generic;

namespace ProtoBuf
{
    public struct KeyValuePairSurrogate<TKey, TValue>
    {
        public TKey Key { get; set; }
        public TValue Value { get; set; }

        public KeyValuePairSurrogate(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }

        public static implicit operator KeyValuePairSurrogate<TKey, TValue>(KeyValuePair<TKey, TValue> pair)
        {
            return new KeyValuePairSurrogate<TKey, TValue>(pair.Key, pair.Value);
        }

        public static implicit operator KeyValuePair<TKey, TValue>(KeyValuePairSurrogate<TKey, TValue> pair)
        {
            return new KeyValuePair<TKey, TValue>(pair.Key, pair.Value);
        }
    }
}

// Stand-in for the SerializedDictionary package: a Dictionary that Unity can serialize.
using System.Collections.Generic;

namespace AYellowpaper.SerializedCollections
{
    public class SerializedDictionary<TKey, TValue> : Dictionary<TKey, TValue> { }
}

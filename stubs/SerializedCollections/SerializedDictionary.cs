// Stand-in for AYellowpaper.SerializedCollections.SerializedDictionary: a Dictionary the inspector can edit.
using System;
using System.Collections.Generic;

namespace AYellowpaper.SerializedCollections
{
    [Serializable]
    public class SerializedDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}

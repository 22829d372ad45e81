namespace System.Collections.Generic;

/// <summary>
/// net48 has no KeyValuePair.Deconstruct, which foreach (var (key, value) in dictionary) needs.
/// </summary>
internal static class KeyValuePairExtensions {
    public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value) {
        key = pair.Key;
        value = pair.Value;
    }
}

/*
 * Multiplies each ItemFloat entry by the multiplier and rounds it, filling an Item array at
 * matching indices.
 */
namespace Mimenia.SDK.Items {
    public static class ItemHelper {
        public static Item[] Convert(this System.Collections.Generic.IList<ItemFloat> _original, float _multiplier = 1) {
            var _items = new Item[_original == null ? 0 : _original.Count];
            // Null input returns an empty array, not null.
            if (_original == null)
                return _items;
            for (var _i = _original.Count - 1; _i >= 0; --_i) _items[_i] = (_original[_i] * _multiplier).Round();
            return _items;
        }
    }
}

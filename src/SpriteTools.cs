using UnityEngine;

/// <summary>
/// Texture coordinates of sprites, for meshes built by hand.
/// </summary>
public static class SpriteTools {
    /// <summary>
    /// The sprite's rectangle in its texture as UV coordinates (0..1), shrunk by _inset pixels on
    /// each side so neighbouring sprites of an atlas do not bleed in. A missing sprite gives the
    /// whole texture.
    /// </summary>
    public static Rect UVs(Sprite _sprite, Vector2 _inset) {
        if (_sprite == null || _sprite.texture == null || _sprite.texture.width <= 0 || _sprite.texture.height <= 0) {
            return new Rect(0f, 0f, 1f, 1f);
        }
        Rect rect = _sprite.textureRect;
        float width = _sprite.texture.width;
        float height = _sprite.texture.height;
        return new Rect(
            (rect.x + _inset.x) / width,
            (rect.y + _inset.y) / height,
            Mathf.Max(0f, rect.width - 2f * _inset.x) / width,
            Mathf.Max(0f, rect.height - 2f * _inset.y) / height);
    }
}

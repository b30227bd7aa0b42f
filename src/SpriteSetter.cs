/*
 * Assigns one sprite to every renderer in the serialized sprites array at once.
 */
using UnityEngine;

public class SpriteSetter : MonoBehaviour {
    [SerializeField]
    private SpriteRenderer[] sprites;

    public void Set(Sprite _sprite) { foreach (var s in sprites) s.sprite = _sprite; }
}

// Stand-in for NGUI's TweenAlpha (NGUI UI toolkit): fades the alpha of its object from `from` to `to`. The alpha
// it drives is the object's CanvasGroup if it has one, else its UI Graphic's colour, else its SpriteRenderer's colour.
using UnityEngine;
using UnityEngine.UI;

public class TweenAlpha : UITweener {
    public float from = 1f;
    public float to = 1f;

    protected override void OnUpdate(float factor, bool isFinished) {
        var alpha = from + (to - from) * factor;
        var group = GetComponent<CanvasGroup>();
        if (group != null) {
            group.alpha = alpha;
            return;
        }
        var graphic = GetComponent<Graphic>();
        if (graphic != null) {
            var color = graphic.color;
            color.a = alpha;
            graphic.color = color;
            return;
        }
        var sprite = GetComponent<SpriteRenderer>();
        if (sprite != null) {
            var color = sprite.color;
            color.a = alpha;
            sprite.color = color;
        }
    }
}

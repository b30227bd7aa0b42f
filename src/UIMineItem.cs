/*
 * Animates one collectible from a mine on the UI. Move drops it between two anchored positions
 * with a bouncing ease and plays GatherSound at each bounce and at the end. PlayGather arcs it to
 * a resource indicator, pulses that indicator and destroys the item. Both return their coroutine
 * so callers can yield on them, and OnDisable cancels a running drop or removes an item whose
 * gather has started.
 */
using Mimenia.SDK;
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIMineItem : MonoBehaviour
{
    public EntityMine.OreItem Target { get; private set; }

    [Tooltip("Изображение предмета, котоый игрок получит при сборе. Не обязательно указывать")]
    public Image ItemImage;
    [Tooltip("Звуковой эффект для сбора предмета")]
    public string GatherSound = string.Empty;

    private Coroutine moveRoutine;
    private Coroutine playGatherRoutine;

    public virtual void Init(EntityMine.OreItem _ore)
    {
        Target = _ore;
        if (ItemImage != null)
        {
            // Only the first container entry supplies the icon, so the ore's container must not be
            // empty when ItemImage is set.
            ItemImage.sprite = _ore.Container[0].Data.icon;
        }
    }

    private void OnDisable()
    {
        if (moveRoutine != null)
        {
            StopCoroutine(moveRoutine);
            moveRoutine = null;
            ((RectTransform)transform).anchoredPosition = Vector3.zero;
        }

        if (playGatherRoutine != null)
        {
            // Any disable after PlayGather has started destroys the item instead of leaving it
            // partway through its flight.
            Destroy(gameObject);
        }
    }

    public Coroutine Move(Vector2 _positionStart, Vector2 _positionEnd, float _time)
    {
        moveRoutine = StartCoroutine(MoveRoutine(_positionStart, _positionEnd, _time));
        return moveRoutine;
    }

    private IEnumerator MoveRoutine(Vector2 _start, Vector2 _end, float _time)
    {
        RectTransform rt = (RectTransform)transform;
        float normal = 0f;
        float normalDelta = 1f / _time;

        bool playSound = !string.IsNullOrEmpty(GatherSound);
        int sign = 1;

        while (normal < 1f)
        {
            normal = Mathf.Min(1f, normal + Time.deltaTime * normalDelta);
            var valNewPosition = Vector2.Lerp(_start, _end, Easing.easeOutBounce(0f, 1f, normal));

            if (playSound)
            {
                int newSign = Math.Sign(valNewPosition.y - rt.anchoredPosition.y);
                // A sound fires when the vertical direction changes after moving down, which is
                // each bounce. Sign starts at 1, so the first downward frame is silent.
                if (newSign != sign && sign < 0) AudioController.Play(GatherSound);
                sign = newSign;
            }
            rt.anchoredPosition = valNewPosition;
            
            yield return null;
        }

        if (playSound)
        {
            AudioController.Play(GatherSound);
        }

        moveRoutine = null;
    }

    public Coroutine PlayGather(ResourceIndicator _target)
    {
        return playGatherRoutine = StartCoroutine(PlayGatherAnimator(_target));
    }

    protected virtual IEnumerator PlayGatherAnimator(ResourceIndicator _target)
    {
        var transformThis = transform;
        var posStart = transformThis.position;
        var posEnd = _target.transform.position + Vector3.up;

        transformThis.SetParent(_target.transform.parent, true);

        var images = GetComponentsInChildren<Image>();
        foreach (var img in images)
        {
            img.material = Materials.Get(MaterialType.UIPostDraw);
        }

        float normal = 0f;
        while (normal < 1f)
        {
            normal = Mathf.Min(1f, normal + Time.deltaTime);
            // The sine adds a hump that peaks 3 units above the straight path at the midpoint, and
            // the whole flight takes about one second.
            transformThis.position =
                Vector3.Lerp(posStart, posEnd, normal) +
                Vector3.up * Mathf.Sin(normal * 180f * Mathf.Deg2Rad) * 3f;
            // Scale stays at 1 until three quarters of the flight and then shrinks linearly. At
            // normal 0.875 it is 4 × 0.125 = 0.5, and it reaches 0 on arrival.
            transformThis.localScale = Mathf.Min(1f, 4f * (1f - normal)) * Vector3.one;
            yield return null;
        }

        if (!string.IsNullOrEmpty(GatherSound))
        {
            AudioController.Play(GatherSound);
        }

        _target.FinalPulse();
        Destroy(gameObject);
    }
}

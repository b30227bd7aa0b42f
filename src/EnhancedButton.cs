using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A button that grows while something is held over it and can pump to draw the eye.
/// </summary>
public class EnhancedButton : Button
{
    [SerializeField] private float hoverScale = 1.2f;
    [SerializeField] private float pumpScale = 1.3f;
    [SerializeField] private float pumpTime = 0.4f;

    private Coroutine pump;

    public void OnHover(bool _hover, PointerEventData _eventData)
    {
        StopPump();
        transform.localScale = Vector3.one * (_hover ? hoverScale : 1f);
    }

    /// <summary>
    /// Grows and shrinks back once.
    /// </summary>
    public void Pump()
    {
        if (!gameObject.activeInHierarchy)
            return;
        StopPump();
        pump = StartCoroutine(PumpRoutine());
    }

    private void StopPump()
    {
        if (pump == null)
            return;
        StopCoroutine(pump);
        pump = null;
        transform.localScale = Vector3.one;
    }

    private IEnumerator PumpRoutine()
    {
        for (float t = 0f; t < pumpTime; t += Time.deltaTime)
        {
            float k = 1f - Mathf.Abs(t / pumpTime * 2f - 1f);
            transform.localScale = Vector3.one * Mathf.Lerp(1f, pumpScale, Easing.easeInOutCirc(0f, 1f, k));
            yield return null;
        }
        transform.localScale = Vector3.one;
        pump = null;
    }
}

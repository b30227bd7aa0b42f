/*
 * Keeps child SpriteRenderers in camera-depth order. Every 0.1 seconds, each renderer's order
 * becomes its offset from this object projected onto the reversed main-camera forward, times 1000
 * and rounded. Reset does a one-off editor pass that instead ranks the renderers and assigns their
 * ranks as orders.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpriteSorter : MonoBehaviour
{
    public SpriteRenderer[] Renderers;
    Coroutine sortingRoutine;

    void Reset()
    {
        Renderers = GetComponentsInChildren<SpriteRenderer>(true);
        var fwd = -Camera.main.transform.forward * 1000;
        var cameraPos = Camera.main.transform.position;
        // The comparison subtracts the two projections, so cameraPos cancels out and only relative
        // depth along the axis decides the rank.
        System.Array.Sort(Renderers,
            (l,r) => System.Math.Sign(
                Vector3.Dot(fwd, l.transform.position - cameraPos) -
                Vector3.Dot(fwd, r.transform.position - cameraPos)
        ));
        for (var i = Renderers.Length-1; i >=0; i--)
            Renderers[i].sortingOrder = i;
    }

    void OnEnable()
    {
        if (Renderers == null)
            Renderers = GetComponentsInChildren<SpriteRenderer>(true);
        this.StartCoroutine(SortingRoutine(), ref sortingRoutine);
    }
    void OnDisable()
    {
        this.StopCoroutine(ref sortingRoutine);
    }
    void OnTransformChildrenChanged()
    {
        Renderers = GetComponentsInChildren<SpriteRenderer>(true);
    }

    IEnumerator SortingRoutine()
    {
        var fwd = -Camera.main.transform.forward * 1000;
        var wfs = new WaitForSeconds(0.1f);

        OnTransformChildrenChanged();
        while (true)
        {
            var p = transform.position;
            var r = Renderers;
            for(var i = 0; i < r.Length; i ++)
            {
                var sr = r[i];
                // For example, a renderer 0.0123 units toward the camera from this object gets
                // order 12.
                sr.sortingOrder = Mathf.RoundToInt(Vector3.Dot(fwd, sr.transform.position-p));
            }
            yield return wfs;
        }
    }
    
}

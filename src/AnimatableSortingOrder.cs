/*
 * Copies a float field into the sorting order of a Renderer and a SortingGroup on the same object
 * every 0.08 seconds in play mode; Awake seeds that field from their current orders.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class AnimatableSortingOrder : MonoBehaviour
{
    [Tooltip("Слой")]
    public float sortingLayer;

    Renderer sr;
    SortingGroup sg;

    static WaitForSeconds waiter = new WaitForSeconds(0.08f);

    private void Awake()
    {
        sr = GetComponent<Renderer>();
        sg = GetComponent<SortingGroup>();
        if (sr != null)
            sortingLayer = sr.sortingOrder;
        // This runs after the renderer check, so when both components exist, the group's order
        // seeds the field.
        if (sg != null)
            sortingLayer = sg.sortingOrder;
    }

    void OnEnable()
    {
        if (!Application.isPlaying)
            return;
        StopAllCoroutines();
        if (sr != null)
            StartCoroutine(SpriteSorter());
        if (sg != null)
            StartCoroutine(GroupSorter());
    }

    IEnumerator SpriteSorter()
    {
        while (true)
        {
            // The cast truncates toward zero, so 2.9 gives 2 and -1.5 gives -1.
            var soi = (int)sortingLayer;
            sr.sortingOrder = soi;
            yield return waiter;
        }
    }
    IEnumerator GroupSorter()
    {
        while (true)
        {
            var soi = (int)sortingLayer;
            sg.sortingOrder = soi;
            yield return waiter;
        }
    }
}

/*
 * Every half second, sets the sorting order of each child's SortingGroup from its localPosition
 * projected onto the reversed main-camera forward, scaled by 1000. It also keeps a SortingGroup on
 * this object only while some child has one, and rebuilds the child list whenever the children
 * change.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Rendering;

public class SortingGroupSorter : MonoBehaviour
{
    Coroutine sortingRoutine;
    List<SortingGroup> childGroups = new List<SortingGroup>();

    void OnEnable()
    {
        this.StartCoroutine(SortingRoutine(), ref sortingRoutine);
    }

    void OnDisable()
    {
        this.StopCoroutine(ref sortingRoutine);
    }

    void OnTransformChildrenChanged()
    {
        childGroups.Clear();
        foreach (Transform t in transform)
        {
            var sg = t.GetComponentInChildren<SortingGroup>();
            if (sg != null)
                childGroups.Add(sg);
        }

        var group = GetComponent<SortingGroup>();
        // Adds or removes this object's own group only when its presence disagrees with whether
        // any child group was found.
        if ((childGroups.Count == 0) != (group == null))
        {
            if (group == null)
                gameObject.AddComponent<SortingGroup>();
            else
                Destroy(group);
        }
    }

    IEnumerator SortingRoutine()
    {
        // The axis is captured once per run, so the camera rotating later does not change it; with
        // the 1000 scale, each 0.001 units along the axis is one order step.
        var fwd = -Camera.main.transform.forward * 1000;
        var wfs = new WaitForSeconds(0.5f);

        OnTransformChildrenChanged();
        while (childGroups != null)
        {
            foreach (var sg in childGroups)
            {
                sg.sortingOrder = Mathf.RoundToInt(Vector3.Dot(fwd, sg.transform.localPosition));
            }
            yield return wfs;
        }
        sortingRoutine = null;
    }
}

/*
 * Opens a chest item: it plays the open animation, spawns InsidesPrefab in its place with the same
 * ore, and waits until that item's own gather flight ends. Then it shrinks the chest over about a
 * second and destroys it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIMineChest : UIMineItem
{
    public Animator Anim;
    public UIMineItem InsidesPrefab;

    protected override IEnumerator PlayGatherAnimator(ResourceIndicator _target)
    {
        Anim.Play("open");
        // Waiting one frame lets the animator enter the open state before its length and progress
        // are read.
        yield return null;

        var info = Anim.GetCurrentAnimatorStateInfo(0);
        yield return new WaitForSeconds(info.length * (1 - info.normalizedTime));

        UIMineItem insides = Instantiate(InsidesPrefab.gameObject).GetComponent<UIMineItem>();
        insides.transform.SetParent(transform.parent, true);
        insides.transform.position = transform.position;
        insides.Init(Target);

        yield return insides.PlayGather(_target);

        float normal = 0f;
        while (normal < 1f)
        {
            normal = Mathf.Min(1f, normal + Time.deltaTime);
            transform.localScale = Vector3.one * Easing.easeInOutCirc(1f, 0f, normal);
            yield return null;
        }
        Destroy(gameObject);
    }
}

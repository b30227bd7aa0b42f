/*
 * Plays a per-item effect when a collectable is collected. For its lifetime, it subscribes to the
 * static EntityCollectable.OnCollectAnimation event. It answers with a coroutine for the first
 * Animations entry whose Data equals the collectable's ItemRequired and has a prefab, or null when
 * none matches. The coroutine spawns the prefab near the entity, blocks clicks on it, pulses its
 * view and waits for the effect, then restores clicking and shrinks and destroys the effect.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;

public class EntityCollectableAnimations : MonoBehaviour
{
    [System.Serializable]
    public class ItemAnimation
    {
        public ItemData Data;
        public GameObject Prefab;
    }

    public ItemAnimation[] Animations;

    private void Awake()
    {
        EntityCollectable.OnCollectAnimation += OnCollect;
    }

    private void OnDestroy()
    {
        // Unsubscribing keeps the static event from holding this destroyed instance.
        EntityCollectable.OnCollectAnimation -= OnCollect;
    }

    private IEnumerator OnCollect(EntityCollectable _entityCollectable)
    {
        if (_entityCollectable == null)
        {
            return null;
        }

        for (int i = 0; i < Animations.Length; ++i)
        {
            if (Animations[i].Data == _entityCollectable.ItemRequired && Animations[i].Prefab != null)
            {
                return Animation(_entityCollectable, Animations[i].Prefab);
            }
        }
        return null;
    }

    private IEnumerator Animation(EntityBase _owner, GameObject _prefab)
    {
        var animation = GameObject.Instantiate(_prefab).transform;
        // Moved 0.25 units against the camera's forward, that is toward the camera, so it sits in
        // front of the entity.
        animation.position = _owner.ViewObjectWorldPosition - GameCamera.instance.transform.forward * 0.25f;
        animation.gameObject.SetActive(true);

        ComponentMapObjectData mapObject = _owner.GetData<ComponentMapObjectData>();
        if (mapObject != null)
        {
            mapObject.IsClickableSet(this, false);
        }

        Vector3 pulse = Vector3.one * 0.95f;
        // Pulses between full and 95% scale four times over 2 seconds.
        TweenScaleMulti.Begin(_owner.ViewGameObject, 2f, _owner.ViewObjectTransform.localScale, Vector3.one, pulse, Vector3.one, pulse, Vector3.one, pulse, Vector3.one, pulse, Vector3.one);

        Animator animator = animation.GetComponentInChildren<Animator>();
        if (animator == null)
        {
            yield return new WaitForSeconds(5f);
        }
        else
        {
            // Waits one frame so the animator has entered its first state before layer 0 is
            // queried.
            yield return null;
            AnimatorStateInfo animationState = animator.GetCurrentAnimatorStateInfo(0);
            // Waits for the rest of the clip but at least 3 seconds: a 4 s clip at normalized time
            // 0.25 gives 3 s, and a 2 s clip at 0 gives 2 s, which is raised to 3.
            yield return new WaitForSeconds(Mathf.Max(3f, animationState.length * (1f - animationState.normalizedTime)));
        }
        if (mapObject != null)
        {
            mapObject.IsClickableReset(this);
        }

        TweenScaleMulti.Begin(animation.gameObject, 0.4f, animation.localScale, Vector3.one, Vector3.zero);
        // The 0.45 s delay lets the 0.4 s shrink finish first.
        GameObject.Destroy(animation.gameObject, 0.45f);
    }
}

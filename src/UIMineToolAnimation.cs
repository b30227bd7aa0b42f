/*
 * Plays a mining tool's animation over a mine panel grid. The static PlayAnimation spawns the tool
 * prefab at the target tile, resolves the affected tiles if none are given, and passes the
 * instance coroutine's steps through to its caller. The instance waits out the current animator
 * state and spawns a destruction effect on each tile. It then shrinks and destroys itself;
 * disabling it after play has started also destroys it.
 */
using System.Collections;
using Mimenia.SDK;
using UnityEngine;

public class UIMineToolAnimation : MonoBehaviour
{
    /// <summary>
    /// Аниматор инструмента
    /// </summary>
    [Tooltip("Аниматор инструмента")]
    public Animator Anim;
    /// <summary>
    /// Эффект, проигрывающийся на блоке при применении на него инструмента
    /// </summary>
    [Tooltip("Эффект, проигрывающийся на блоке при применении на него инструмента")]
    public ParticleSystem BlockDestructionEffect;

    /// <summary>
    /// Ссылка на панель шахты, в которой проигрывается анимация
    /// </summary>
    public UIMine Owner { get; set; }

    /// <summary>
    /// Set when play starts, so OnDisable destroys the object only after that and a prefab disabled
    /// earlier survives.
    /// </summary>
    private bool isAnimated;

    private void Reset()
    {
        // Unity editor Reset fills Anim from the children.
        Anim = GetComponentInChildren<Animator>();
    }

    public virtual IEnumerator PlayAnimation(EntityMine.Tile[] _tiles)
    {
        isAnimated = true;
        // One frame passes so the animator has entered its state before its length is read.
        yield return null;
        
        var info = Anim.GetCurrentAnimatorStateInfo(0);
        // Waits out the rest of the state: a 1.2 s clip at normalizedTime 0.25 waits 0.9 s.
        yield return new WaitForSeconds(info.length * (1 - info.normalizedTime));
        
        foreach (var t in _tiles)
        {
            var pos = Owner.GetGridPosition(t.X, t.Y, false);
            var effect = Instantiate(BlockDestructionEffect.gameObject).GetComponent<ParticleSystem>();
            // Effects are parented to OresLayout, not to the tool, so they outlive it, and each is
            // destroyed after its main duration.
            effect.transform.SetParent(Owner.OresLayout, false);
            ((RectTransform)effect.transform).anchoredPosition = pos;
            Destroy(effect.gameObject, effect.main.duration);
        }

        // The shrink runs as a separate coroutine on this object; the enumeration seen by the
        // caller ends here.
        StartCoroutine(DoDestroy());
    }

    private IEnumerator DoDestroy()
    {
        var scale = 0f;
        var tr = transform;
        var localScale = tr.localScale;
        while (scale < 1f)
        {
            tr.localScale = localScale * Easing.easeInOutCirc(1f, 0f, scale);
            // Scale advances 3 per second, so the shrink from full size to zero takes about a
            // third of a second.
            scale += Time.deltaTime * 3;
            yield return null;
        }
        
        Destroy(gameObject);
    }

    private void OnDisable()
    {
        if (isAnimated)
            Destroy(gameObject);
    }

    public static IEnumerator PlayAnimation(UIMine _mine, EntityMine.Tile _target, EntityMineSettings.Tool _tool, EntityMine.Tile[] _tiles = null)
    {
        if (_tool.ToolPrefab != null)
        {
            var go = Instantiate(_tool.ToolPrefab.gameObject);
            var anim = go.GetComponent<UIMineToolAnimation>();
            anim.Owner = _mine;
            var tr = (RectTransform) anim.transform;
            tr.SetParent(_mine.OresLayout, false);
            tr.anchoredPosition = _mine.GetGridPosition(_target.X, _target.Y, false);
            anim.gameObject.SetActive(true);

            if (_tiles == null)
            {
                // Targets come from the tool logic, using the target's owner, X and YLocal.
                _tiles = _tool.Logic.GetTargets(_target.Owner, _target.X, _target.YLocal);
            }

            var task = anim.PlayAnimation(_tiles);

            // The instance enumerator is stepped by hand, so the caller's coroutine yields the
            // same values and finishes with it; without a ToolPrefab nothing plays.
            while (task.MoveNext())
            {
                yield return task.Current;
            }
        }

        yield break;
    }
}

using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary>
/// The trader's figure: idle at the stall, or busy (away selling). SetIdle switches it; with a
/// trader entity the figure follows its availability when the view is set up.
/// </summary>
public class EntityTraderView : MonoBehaviour, IEntityView {
    private static readonly int idIdle = Animator.StringToHash("IsIdle");

    public Animator Animator;

    public void Init(EntityBase _base, EntityData _data) {
        if (Animator == null) {
            Animator = GetComponentInChildren<Animator>();
        }
        var trader = _base as EntityTrader;
        if (trader != null) {
            SetIdle(trader.IsAvailable);
        }
    }

    public void SetIdle(bool _isIdle) {
        if (Animator != null) {
            Animator.SetBool(idIdle, _isIdle);
        }
    }
}

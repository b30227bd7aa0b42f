using System;
using UnityEngine;

/// <summary>
/// One piece of a clearable object; the swipe lowers its Life and moves it through ClearState.
/// </summary>
[RequireComponent(typeof(Animator))]
public class ClearableObjectItem : MonoBehaviour
{
	/// <summary>
	/// Состояния срезания
	/// </summary>
	public enum ClearState : byte
	{
		/// <summary>
		/// Order matters: the owner and the swipe handler compare states with &gt;= and &lt;
		/// ClearingEnd.
		/// </summary>
		Uncleared,
		Clearing,
		ClearingEnd,
		Cleared
	}

	/// <summary>
	/// Количество урона в секунду
	/// </summary>
	public float DamagePerSecond = 1;
	/// <summary>
	/// Событие, которое вызывается когда меняется состояние срезания
	/// </summary>
	public event Action<ClearableObjectItem, ClearState, ClearState> OnStateChanged;

	[SerializeField, HideInInspector] private Animator anims;
	[HideInInspector] public ClearableObject Owner;
	[HideInInspector] public Collider Collider;

	/// <summary>
	/// Запас жизни
	/// </summary>
	[NonSerialized] public float Life;

	/// <summary>
	/// Стейт
	/// </summary>
	private ClearState state;
	/// <summary>
	/// Текущее состояние
	/// </summary>
	public ClearState State
	{
		get { return state; }
		set
		{
			// Same-value assignments are ignored, so neither the animation nor the event repeats.
			if (state != value)
			{
				ClearState previous = state;
				state = value;

				string stateName = state.ToString();
				// Plays the animator state named after the enum value only if the controller has
				// it, so items without such states still work.
				if(anims.HasState(0, Animator.StringToHash(stateName)))
				{
					anims.Play(stateName);
				}

				OnStateChanged.Execute(this, previous, state);
			}
		}
	}

	void OnEnable()
	{
		// Colliders stay off until the owner calls ClearingBegin, so swipes hit nothing outside a
		// clearing.
		Collider.enabled = false;
	}
}

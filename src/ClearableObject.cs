using System;
using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary>
/// View for a clearable obstacle: counts finished items and ends the clearing when enough are done
/// or after FoolproofLevel releases.
/// </summary>
public class ClearableObject : MonoBehaviour, IEntityView
{
	/// <summary>
	/// Элементы, из которых состоит объект
	/// </summary>
	public ClearableObjectItem[] Items = new ClearableObjectItem[0];
	/// <summary>
	/// Прогресс очистки объекта
	/// </summary>
	public float Progress { get { return (float)clearedItems / Items.Length; } }
	/// <summary>
	/// После скольки процентов очискти она будет считаться успешной
	/// </summary>
	[Range(0, 1)]
	[Tooltip("После скольки процентов очискти она будет считаться успешной")]
	public float ClearThreshold = 0.9f;
	/// <summary>
	/// После скольки процентов очистки окно очистки закроется автоматически, не дожидась окончания свапа
	/// </summary>
	[Range(0, 1)]
	[Tooltip("После скольки процентов очистки окно очистки закроется автоматически, не дожидась окончания свапа")]
	public float ClearStopThreshold = 1;
	/// <summary>
	/// Количество попыток сбора, которые нужно, чтобы объект сдался и сам себя расчистил
	/// </summary>
	[Tooltip("Количество попыток сбора, которые нужно, чтобы объект сдался и сам себя расчистил")]
	public int FoolproofLevel = 3;
	/// <summary>
	/// Событие, которое вызывается когда процесс очистки завершён
	/// </summary>
	public event Action<bool> OnClearEnd;

	/// <summary>
	/// Counts calls to ClearingEnd across attempts and is never reset, so after FoolproofLevel
	/// releases the object always clears.
	/// </summary>
	int clearTries = 0;
	int clearedItems = 0;

	[NonSerialized] public EntityBase Owner;

	/// <summary>
	/// Вызывается, когда начинается процесс очистки
	/// </summary>
	public virtual void ClearingBegin()
	{
		// Each attempt starts from zero; items get full Life again and accept swipes through their
		// colliders.
		clearedItems = 0;
		for (int i = Items.Length - 1; i >= 0; --i)
		{
			Items[i].OnStateChanged += this.OnStateChanged;
			Items[i].Collider.enabled = true;
			Items[i].Life = 1;
		}
	}
	/// <summary>
	/// Вызывается, когда заканчивается преждевременно очистка (отпустили объект)
	/// </summary>
	public virtual bool ClearingEnd()
	{
		// The pre-increment counts this release before comparing, so with FoolproofLevel 3 the
		// third release clears regardless of progress. Progress is read before the count is zeroed
		// below.
		bool isCleared = (++clearTries >= FoolproofLevel) || Progress >= ClearThreshold;
		clearedItems = 0;
		for (int i = Items.Length - 1; i >= 0; --i)
		{
			ClearableObjectItem item = Items[i];
			// Unsubscribe before forcing the final state, so those state changes do not feed back
			// into OnStateChanged and call ClearingEnd again.
			item.OnStateChanged -= this.OnStateChanged;
			item.Collider.enabled = false;
			item.State = isCleared
				? ClearableObjectItem.ClearState.Cleared
				: ClearableObjectItem.ClearState.Uncleared;

			Items[i].Life = isCleared ? 0 : 1;
		}

		OnClearEnd.Execute(isCleared);
		return isCleared;
	}

	private void Awake()
	{
		for (int i = Items.Length - 1; i >= 0; --i)
		{
			Items[i].Owner = this;
		}
	}

	private void OnStateChanged(ClearableObjectItem _item, ClearableObjectItem.ClearState _previousState, ClearableObjectItem.ClearState _clearState)
	{
		// Relies on the enum order: ClearingEnd and Cleared both count as finished. Only crossings
		// between unfinished and finished change the counter, so repeated Clearing updates are not
		// counted twice.
		bool previousStateFinished = _previousState >= ClearableObjectItem.ClearState.ClearingEnd;
		bool stateFinished = _clearState >= ClearableObjectItem.ClearState.ClearingEnd;
		if(previousStateFinished != stateFinished)
		{
			clearedItems += stateFinished ? 1 : -1;

			// A finished item stops taking swipe hits.
			_item.Collider.enabled = !stateFinished;

			// With the default ClearStopThreshold of 1 this fires only when every item is
			// finished, e.g. 10 of 10.
			if (Progress >= ClearStopThreshold)
			{
				ClearingEnd();
			}
		}
	}

	public void Init(EntityBase _base, EntityData _data)
	{
		this.Owner = _base;
	}
}

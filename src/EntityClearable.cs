/*
 * Wraps a clearable map object. It refuses the first selection below a player level or before a
 * required quest, and forwards the start and end of clearing to the view's ClearableObject. On a
 * successful clear it grants items, throws out spawned items, creates a replacement entity and
 * destroys itself. The view component is picked up in OnViewEnable and unsubscribed in
 * OnViewDisable, so clearing calls do nothing while no view exists. Each result, success or not,
 * is raised on both the instance event and the static event.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

[HideEntities]
public class EntityClearable : EntityBase
{
	public int Level = 1;
	[Id(typeof(QuestDatabase))]
	public int QuestRequired = -1;
	/// <summary>
	/// Сущность, создаваемая при очистке
	/// </summary>
	[Id(typeof(EntityDatabase))]
	[Tooltip("Сущность, создаваемая при очистке")]
	public int EntityOnClear = -1;
	public ItemLight[] GiveOnClear = new ItemLight[0];
	public ItemLight[] SpawnOnClear = new ItemLight[0];
	/// <summary>
	/// Событие, которое вызывается когда процесс очистки завершён
	/// </summary>
	public event Action<bool> OnClearEnd;
	/// <summary>
	/// Событие, которое вызывается когда процесс очистки завершён (глобально, для всех EntityClearable)
	/// </summary>
	public static event Action<EntityClearable, bool> OnGlobalClearEnd;

	private ClearableObject obj;
	private EntityData viewedAs;
	/// <summary>
	/// When EntityOnClear resolves to database data, the entity presents that entity's data instead
	/// of its own.
	/// </summary>
	public override EntityData EntityData
	{
		get { return viewedAs ?? base.EntityData; }
	}

	protected override void Init()
	{
		var data = GetData<ComponentMapObjectData>();
		data.OnSelectFirst += CheckLevel;

		this.viewedAs = EntityDatabase.instance[EntityOnClear];
	}

	/// <summary>
	/// Shows a floating message and returns true when the player's level is below Level, or when
	/// the required quest is neither playing nor complete. Returns false only when both checks
	/// pass.
	/// </summary>
	private bool CheckLevel(bool _b)
	{
		if(Player.level < Level)
		{
			SoaringText.instance.Init(Level, 1);
			return true;
		}

		QuestData quest = QuestDatabase.Instance[QuestRequired];
		if(quest != null && !Player.Quests.IsPlayingOrComplete(quest))
		{
			SoaringText.instance.Init(Language.Get("wait_button", Extensions.Localize(quest.name)));
			return true;
		}
		return false;
	}

	/// <summary>
	/// Вызывается, когда начинается процесс очистки
	/// </summary>
	public void ClearingBegin()
	{
		if (obj != null)
		{
			obj.ClearingBegin();
		}
	}
	/// <summary>
	/// Вызывается, когда заканчивается преждевременно очистка (отпустили объект)
	/// </summary>
	public bool ClearingEnd()
	{
		// Without a view component, the attempt counts as not cleared.
		return obj != null && obj.ClearingEnd();
	}

	protected override GameObject ViewObjectInstantiate(EntityData _entity)
	{
		return base.ViewObjectInstantiate(EntityDataActual);
	}

	protected override void OnViewEnable()
	{
		this.obj = GetViewComponent<ClearableObject>();
		if(obj != null)
		{
			obj.OnClearEnd += DestroyOnClear;
		}
	}

	private void DestroyOnClear(bool _b)
	{
		if (_b)
		{
			Player.Items.AddItems(ItemLight.AsItems(GiveOnClear), ViewGameObject, StatisticTag.DESTROY);

			foreach(var x in SpawnOnClear)
			{
				// Each spawned item starts within half a unit of the view on X and Z. It is
				// launched upward at 3 plus up to 1 sideways, falls under gravity and bounces.
				var item = ItemObject.Create(x, ViewObjectPosition + Extensions.RandomXZ(Vector3.one, -0.5f, .5f));
				ObjectParticle particle = item.gameObject.AddComponent<ObjectParticle>();
				particle.Life = -1f;
				particle.Drag = new Vector3(0.98f, 1f, 0.98f);
				particle.BounseKoef = new Vector3(0.6f, -0.25f, 0.6f);
				particle.UseBounce = true;
				particle.Speed = Vector3.up * 3f + Extensions.RandomXZ(new Vector3(1f, 0f, 1f), -1f, 1f);
				particle.Gravity = Vector3.down * 9.81f;
			}

			EntityData readyEntity = EntityDatabase.instance[EntityOnClear];
			if (readyEntity != null)
			{
				Create(readyEntity, ViewObjectPosition, _controller: Controller).ViewObjectCreate();
			}

			// Destroy(false, false) leaves the view object in place, and that object is destroyed
			// separately after a 3 second delay.
			Destroy(obj.gameObject, 3);
			Destroy(false, false);
		}
		// Raised for failed attempts too, and after the entity has already been destroyed on
		// success.
		OnClearEnd.Execute(_b);
		OnGlobalClearEnd.Execute(this, _b);
	}

	protected override void OnViewDisable()
	{
		if(obj != null)
		{
			obj.OnClearEnd -= DestroyOnClear;
		}
		obj = null;
	}
}

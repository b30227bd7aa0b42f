/*
 * Completes when the storage named StorageName is extended, either by any step (Level <= 0) or to
 * at least Level. Storage update events set isComplete and finish the quest, OnStart completes
 * from that flag, and ShouldAbandon drops the quest when a positive Level is already reached.
 */
using Mimenia.SDK;
using UnityEngine;

public class QuestLogicExtendStorage : QuestLogic
{
	public string		StorageName = "storage";
	[Tooltip("Уровень, до которого надо расширить. <=0 - следующий уровень")]
	public int			Level = -1;
	public EntityData	StorageEntity;

	Mimenia.SDK.Items.PlayerItems.Storage	Target								{ get { return Player.Current.Items.GetStorage(StorageName); } }

	public override bool						ShouldAbandon()					{ return Level > 0 && Target.StorageLevel >= Level; }

	protected override void		OnQuestBegin()
	{
		Mimenia.SDK.Items.PlayerItems.Storage.OnStorageUpdate += OnUpdated;
	}
	protected override void		OnEnd()
	{
		Mimenia.SDK.Items.PlayerItems.Storage.OnStorageUpdate -= OnUpdated;
	}
	private void				OnUpdated(Mimenia.SDK.Items.PlayerItems.Storage	 _storage, UnityEngine.GameObject _object)
	{
		if (Target != _storage)
			return;
		// With Level <= 0 any update of this storage counts; with Level 4, an update leaving it at
		// 3 does nothing and one reaching 4 completes it.
		if (Level <= 0 || _storage.StorageLevel >= Level)
		{
			isComplete = true;
			Complete();
		}
	}


	bool		isComplete;
	protected override void		OnStart()
	{
		if (isComplete)
			Complete();
	}

	public override QuestActions.Objective		GetObjectivesInfo()
	{
		if (Level <= 0)
			return new QuestActions.Objective(
				this,
				Language.Get("QuestExtendStorage"),
				StorageEntity.icon,
							isComplete ? 1 : 0, 1);

		return new QuestActions.Objective(
			this,
			Language.Get("QuestExtendStorage"),
			StorageEntity.icon,
			Target.StorageLevel,
			Level);
	}

	public override void	Show()
	{
		GameCamera.instance.ShowObject(Player.Current.Entities.GetEntity(StorageEntity).ViewObjectTransform);
	}
}

/*
 * Counts the player's House-category entities that have a fence of Data's id, replacing the base
 * count while reusing QuestLogicBuild's events and serialization.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Fences;

public class QuestLogicBuildFence : QuestLogicBuild
{
	public const string Name = "Quests/BuildFence";
	public const string Description = "Построить указанное количество заборов.";

	public override int		GetProgress()
	{
		int res = 0;
		foreach (EntityBase entity in Player.Current.Entities.GetEntities(EntityCategory.House))
			if (HouseFenceBuilder.Instance.FenceExists(entity.ID, Data.id))
				++res;
		return res;
	}
}

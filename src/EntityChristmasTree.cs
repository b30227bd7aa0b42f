using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;

/// <summary>
/// The New Year tree, decorated through its job queue: each decoration is a recipe, and putting
/// one up (queueing its job) raises OnDecorationUsed.
/// </summary>
public class EntityChristmasTree : EntityProducer {
    public event Action<ItemCraftData> OnDecorationUsed;

    protected override void Init() {
        base.Init();
        jobs.OnProduceEnqueue += (_data, _job) => {
            var recipe = jobs.Settings == null ? null : jobs.Settings.GetRecipe(_job.ID);
            OnDecorationUsed.Execute(recipe);
        };
    }
}

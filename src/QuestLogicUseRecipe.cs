/*
 * Quest step that counts how many times a production job for Item is enqueued anywhere and
 * completes when the count reaches Count. On quest begin it resolves the producer entity for Item
 * and subscribes to the global enqueue event; OnEnd unsubscribes, and progress is saved under "p".
 */
using UnityEngine;

using Mimenia.SDK.Entities;

public class QuestLogicUseRecipe : QuestLogic
{
    public const string Name = "Quests/UseRecipe";
    public const string Description = "Запустить рецепт для указанного предмета указанное число раз.";

    [Tooltip("Запуск рецепта для указанного предмета")]
    public ItemData Item;
    public int Count;

    private EntityData producer;
    private int progress = 0;

    protected override string Autoname()
    {
        return "Use Recipe: " + (Item != null ? Item.name : "null");
    }

    protected override void OnQuestBegin()
    {
        base.OnQuestBegin();

        producer = EntityDatabase.instance.GetProducer(Item.id);

        ComponentJobQueueData.OnGlobalProduceEnqueue += CheckBegin;
    }

    protected override void OnStart()
    {
        // Completes at once when saved progress already meets Count, for example p restored at 3
        // with Count 3.
        if (progress >= Count)
        {
            Complete();
        }
    }

    protected override void OnEnd()
    {
        ComponentJobQueueData.OnGlobalProduceEnqueue -= CheckBegin;
    }

    private void CheckBegin(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        // Counting happens at enqueue time, so a job counts even if it never finishes; jobs for
        // other items are ignored.
        if (_entityJob.AsItem != Item) return;

        progress++;

        onProgressUpdate.Execute();

        if (progress >= Count)
        {
            Complete();
        }
    }

    public override QuestActions.Objective GetObjectivesInfo()
    {
        return new QuestActions.Objective(this, Language.Get("QuestUseRecipe") + ": " + Item.name.CapitalLocalize(), GetItemHint(Item), Item.icon, progress, Count);
    }

    public override void Show()
    {
        // producer is null when the database has no producer for Item, and the player then gets a
        // floating message instead.
        if (producer != null)
        {
            ShowObject(producer, true);
        }
        else
        {
            SoaringText.instance.Init(Language.Get("QuestProducerNotFound"));
        }
    }

    public override JsonObject Serialize()
    {
        var dict = base.Serialize();

        dict["p"] = progress;

        return dict;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);

        progress = JSONHelper.Get<int>(_data, "p");
    }
}

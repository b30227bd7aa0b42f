/*
 * Draws one icon per quest slot of an EntityBoard: a rejected quest on cooldown, a ready quest and
 * any other active quest each get their own sprite, and every other slot is cleared. Icons are
 * redrawn when the board unlocks, regenerates, completes or rejects a quest, or when the player's
 * items change, since items decide whether a quest is ready.
 */
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class EntityBoardView : MonoBehaviour, Mimenia.SDK.Entities.IEntityView
{
    public Sprite IconActive;
    public Sprite IconReady;
    public Sprite IconRejected;
    public SpriteRenderer[] Icons;
    /// <summary>
    /// Ассоциированная с эти профилем сущность
    /// </summary>
    EntityBoard owner;

    public void Init(Mimenia.SDK.Entities.EntityBase _base, EntityData _data)
    {
        owner = _base as EntityBoard;
        // On any other entity type the view subscribes to nothing, and OnDestroy skips unhooking
        // for the same reason.
        if (owner == null) return;
        owner.Player.Items.ItemsUpdatedEvent += OnItems;
        owner.OnUnlocked += Refresh;
        owner.OnGenerateTasks += Refresh;
        owner.OnQuestComplete += Refresh;
        owner.OnQuestRejected += Refresh;
        Refresh();
    }

    void OnDestroy()
    {
        if (owner == null) return;
        owner.Player.Items.ItemsUpdatedEvent -= OnItems;
        owner.OnUnlocked -= Refresh;
        owner.OnGenerateTasks -= Refresh;
        owner.OnQuestComplete -= Refresh;
        owner.OnQuestRejected -= Refresh;
    }

    void Refresh()
    {
        for (var i = 0; i < Icons.Length; i++)
        {
            var item = owner.Tasks == null ? null : owner.Tasks.Get(i, null);
            if (item != null && (item.state == QuestState.Active || item.state == QuestState.Complete) && item.tasks.Count > 0)
            {
                // A positive time means a rejection cooldown, which outranks readiness.
                if (item.time > 0) Icons[i].sprite = IconRejected;
                else Icons[i].sprite = item.ready ? IconReady : IconActive;
            }
            else Icons[i].sprite = null;
        }
    }

    void Refresh(EntityBoard _entityBoard, QuestInfo _questInfo) { Refresh(); }

    void Refresh(EntityBoard _entityBoard) { Refresh(); }

    void OnItems(int _pId, int _pCount, StatisticTag pStatisticTag) { Refresh(); }
}

/*
 * Makes sure entities or plain objects exist at a position for the tutorial. In Entity mode it
 * creates only enough entities to reach Count, then shows every existing one at the position. In
 * GameObject mode it always instantiates Count copies and records them in a static pool keyed by
 * the stage. Those copies are destroyed when that stage stops. With SetTarget set, the spawned or
 * found objects replace the current targets.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionSpawn : TutorialAction
{
    public enum Option
    {
        Entity,
        GameObject
    }

    /// <summary>
    /// Objects spawned per stage controller, kept so RootOnStop can destroy them.
    /// </summary>
    private static Dictionary<ITutorialStageController, List<GameObject>> SpawnPool = new Dictionary<ITutorialStageController, List<GameObject>>();
    public const string     Name = "Entities/Spawn";
    public Option           SpawnType;
    public bool             SetTarget;

    [DatabaseEntryFilter]
    public EntityData       Entity;
    public GameObject       Object;

    [VectorPositioner]
    public Vector3          Position;
    [Tooltip("Количество сущностей, которые должны быть на карте.")]
    public byte             Count = 1;

    protected override void Begin()
    {
        var pos = Position;
        if (SetTarget)
        {
            Owner.Targets.Clear();
            Owner.UITargets.Clear();
        }

        switch (SpawnType)
        {
            case Option.Entity:
                var allEntities = Player.Current.Entities.GetEntities(Entity);
                // Creates only the missing entities. With Count 3 and one existing entity, i runs
                // 2 and 1, so two are created. If there are already Count or more, none are
                // created.
                for (int i = Count - 1; i >= allEntities.Count; i--)
                {
                    var entity = EntityBase.Create(Entity, pos);
                    if (SetTarget)
                        Owner.Targets.Add(entity);
                    entity.ViewObjectCreate();
                }
                // Existing entities are moved to the spawn position by having their view object
                // created there.
                foreach (var entityBase in allEntities)
                {
                    entityBase.ViewObjectCreate(pos);
                    if (SetTarget)
                        Owner.Targets.Add(entityBase);
                }
                break;
            case Option.GameObject:
                // Removing the handler before adding it keeps one stop handler per stage, however
                // many spawns run.
                Root.OnStopEvent -= RootOnStop;
                Root.OnStopEvent += RootOnStop;
                var list = SpawnPool.GetOrNew(Root);
                for (int i = Count - 1; i >= 0; i--)
                {
                    var go = UnityEngine.Object.Instantiate(Object);
                    go.transform.position = pos;
                    list.Add(go);
                    if (SetTarget)
                        Owner.UITargets.Add(go);
                }
                break;
        }
        if (SetTarget)
            GameCamera.UpdateRestrictions();
        Complete();
    }

    /// <summary>
    /// Runs once per stage stop. It destroys the pooled objects that still exist and then forgets
    /// the stage's pool.
    /// </summary>
    private static void RootOnStop(ITutorialStageController _tutorialStageController)
    {
        _tutorialStageController.OnStopEvent -= RootOnStop;
        var goList = SpawnPool.GetOrDefault(_tutorialStageController);
        if (goList == null)
            return;
        foreach (var go in goList)
        {
            if(go != null)
                UnityEngine.Object.Destroy(go);
        }

        SpawnPool.Remove(_tutorialStageController);
    }
}

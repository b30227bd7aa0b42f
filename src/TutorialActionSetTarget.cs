/*
 * Selects map entities as the stage's targets and orders them. Each id in Data is read as an
 * entity id, a database entry or a category, depending on Type. Begin fills Owner.Targets, makes
 * sure each target has a view object and colliders, and then updates the camera limits. With
 * AutoUpdate set, the action stays registered in a static table keyed by its stage. Entity create
 * and destroy events, hooked once in the static constructor, then rebuild and re-sort the target
 * list of every registered action until that stage stops. The static sort helpers are also used by
 * other actions on their own lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionSetTarget : TutorialAction
{
    public enum SortType : byte
    {
        ByEntity = 0,
        ByID = 1,
        ByCategory = 2,
    }

    public enum OrderType : byte
    {
        NoChanged = 0,
        Reversed = 4,
        LeftToRight = 1,
        RightToLeft = 2,
        Random = 3,
        CameraDistance = 5,
    }

    public const string Name = "Targets/EntitySelect";
    public const string Description = "Выбирает сущность/сущности на карте по определённому условию. Найденные сущности используются в других функциях.";

    /// <summary>
    /// Holds the actions whose stages still want automatic refreshing. Because it is keyed by the
    /// stage controller, each stage has at most one entry.
    /// </summary>
    private static readonly Dictionary<ITutorialStageController, TutorialActionSetTarget> Listeners = new Dictionary<ITutorialStageController, TutorialActionSetTarget>(32);

    public SortType   Type;
    public OrderType  Order;

    [Tooltip("Автоматически обновлять список целей при изменении их числа на карте")]
    public bool AutoUpdate;
    /// <summary>
    /// Lookup keys. Their meaning depends on Type, and every entry adds its matches to the same
    /// target list.
    /// </summary>
    public ushort[] Data = new ushort[1];

    static TutorialActionSetTarget()
    {
        EntityBase.OnEntityCreate += OnCreate;
        EntityBase.OnEntityDestroy += OnDestroy;
    }
    /// <summary>
    /// Only the first key is shown in the name. An empty Data array falls back to the base name.
    /// </summary>
    protected override string Autoname()
    {
        if (Data.Length == 0)
        {
            return base.Autoname();
        }

        switch (Type)
        {
            case SortType.ByEntity:
                return base.Autoname() + ": " + EntityDatabase.instance[Data[0]];
            case SortType.ByID:
                return base.Autoname() + ": " + Data[0];
            case SortType.ByCategory:
                return base.Autoname() + ": " + (EntityCategory)Data[0];
        }

        return base.Autoname();
    }

    protected override void Begin()
    {
        // This rebuilds the target list from scratch and sorts it by Order before any view objects
        // are touched.
        GetTargets(Owner.Targets, Type, Order, Data);

        foreach (var entityBase in Owner.Targets)
        {
            // A view object is created first so the null check below can tell whether the entity
            // is shown on the map at all.
            entityBase.ViewObjectCreate();
            if (entityBase.ViewObject == null)
            {
                continue;
            }
            var dataByType = entityBase.GetData<ComponentMapObjectData>();
            if (dataByType != null)
            {
                dataByType.mapObject.RequestColliders();
            }
        }

        // The camera limits are recalculated after the target list changes, so they match the new
        // targets.
        GameCamera.UpdateRestrictions();
        Complete();

        // Without AutoUpdate, any registration left over for this stage is dropped, so it stops
        // being refreshed.
        if (!AutoUpdate)
        {
            Root.OnStopEvent -= OnStop;
            Listeners.Remove(Root);
            return;
        }

        Root.OnStopEvent += OnStop;
        Listeners.Replace(Root, this);
    }

    private static void OnDestroy(EntityBase _entityBase, bool _b)
    {
        UpdateTargets();
    }

    private static void OnCreate(EntityBase _entityBase)
    {
        UpdateTargets();
    }

    private static void OnStop(ITutorialStageController _tutorialStageController)
    {
        Listeners.Remove(_tutorialStageController);
        _tutorialStageController.OnStopEvent -= OnStop;
    }

    /// <summary>
    /// Runs on every entity creation or destruction. It only rebuilds and re-sorts each registered
    /// action's list; it does not create view objects or update camera limits as Begin does.
    /// </summary>
    private static void UpdateTargets()
    {
        foreach (var action in Listeners.Values)
        {
            GetTargets(action.Owner.Targets, action.Type, action.Order, action.Data);
        }
    }

    /// <summary>
    /// Clears the list, then appends matches for each key in order. For example, ByID with Data {3,
    /// 7} yields entity 3 then entity 7, and any id with no entity is skipped. Repeated keys add
    /// their matches again, and empty Data leaves the list empty.
    /// </summary>
    public static void GetTargets(List<EntityBase> _list, SortType Type, params ushort[] Data)
    {
        _list.Clear();
        foreach (var id in Data)
        {
            switch (Type)
            {
                case SortType.ByID:
                    var entityBase = Player.Current.Entities.GetEntityByID(id);
                    if (entityBase != null)
                    {
                        _list.Add(entityBase);
                    }
                    break;
                case SortType.ByEntity:
                    var entities = Player.Current.Entities.GetEntities(EntityDatabase.instance[id]);
                    if (entities != null)
                    {
                        _list.AddRange(entities);
                    }
                    break;
                case SortType.ByCategory:
                    var entityBases = Player.Current.Entities.GetEntities((EntityCategory)id);
                    if (entityBases != null)
                    {
                        _list.AddRange(entityBases);
                    }
                    break;
            }
        }
    }

    public static void GetTargets(List<EntityBase> _list, SortType Type, OrderType _order, params ushort[] Data)
    {
        GetTargets(_list, Type, Data);
        SortTargets(_list, _order);
    }

    /// <summary>
    /// Reorders the list in place. Random repeatedly moves a randomly picked remaining element to
    /// the end of the rebuilt list, which gives a shuffle. The List.Sort used by the other orders
    /// is not stable, so elements that compare equal may swap.
    /// </summary>
    public static void SortTargets(List<EntityBase> _list, OrderType _order)
    {
        if (_order == OrderType.NoChanged)
        {
            return;
        }

        switch (_order)
        {
            case OrderType.Random:
                var randomizedList = new List<EntityBase>(_list);
                _list.Clear();
                while (randomizedList.Count > 0)
                {
                    var pick = UnityEngine.Random.Range(0, randomizedList.Count);
                    _list.Add(randomizedList[pick]);
                    randomizedList.RemoveAt(pick);
                }
                break;
            case OrderType.Reversed:
                var reversedList = new List<EntityBase>(_list);
                _list.Clear();
                for (var i = reversedList.Count - 1; i >= 0; i--)
                {
                    _list.Add(reversedList[i]);
                }
                break;
            case OrderType.CameraDistance:
                // The pivot is read once, so every comparison during the sort uses the same
                // centre.
                var pivot = GameCamera.instance.GetPivot();
                _list.Sort((_l, _r) => SortByDistance(_l, _r, pivot));
                break;
            case OrderType.LeftToRight:
                _list.Sort(SortL2R);
                break;
            case OrderType.RightToLeft:
                // Swapping the arguments reverses the left-to-right comparison.
                _list.Sort((e1, e2) => SortL2R(e2, e1));
                break;
        }
    }

    /// <summary>
    /// Works the same way as the entity overload, but reads positions from each object's transform.
    /// </summary>
    public static void SortTargets(List<GameObject> _list, OrderType _order)
    {
        if (_order == OrderType.NoChanged)
        {
            return;
        }

        switch (_order)
        {
            case OrderType.Random:
                var randomizedList = new List<GameObject>(_list);
                _list.Clear();
                while (randomizedList.Count > 0)
                {
                    var pick = UnityEngine.Random.Range(0, randomizedList.Count);
                    _list.Add(randomizedList[pick]);
                    randomizedList.RemoveAt(pick);
                }
                break;
            case OrderType.Reversed:
                var reversedList = new List<GameObject>(_list);
                _list.Clear();
                for (var i = reversedList.Count - 1; i >= 0; i--)
                {
                    _list.Add(reversedList[i]);
                }
                break;
            case OrderType.CameraDistance:
                var pivot = GameCamera.instance.GetPivot();
                _list.Sort((_l, _r) => SortByDistance(_l, _r, pivot));
                break;
            case OrderType.LeftToRight:
                _list.Sort(SortL2R);
                break;
            case OrderType.RightToLeft:
                _list.Sort((e1, e2) => SortL2R(e2, e1));
                break;
        }
    }

    /// <summary>
    /// Compares positions projected onto the camera's right vector, so the leftmost object on
    /// screen sorts first. With right = (1,0,0), x = 5 against x = 2 gives 3, so the sign is 1 and
    /// the second object comes first.
    /// </summary>
    private static int SortL2R(GameObject _e1, GameObject _e2)
    {
        var camRight = GameCamera.instance.camera.transform.right;
        var @float = Vector3.Dot(camRight, _e1.transform.position) - Vector3.Dot(camRight, _e2.transform.position);
        return Math.Sign(@float);
    }

    /// <summary>
    /// Squared distances keep the same order as real distances without a square root. From the
    /// origin, (3,0,0) gives 9 and (0,0,2) gives 4, so the result is 1 and the nearer one sorts
    /// first.
    /// </summary>
    private static int SortByDistance(GameObject _e1, GameObject _e2, Vector3 _center)
    {
        float @float;
        {
            @float = (_center - _e1.transform.position).sqrMagnitude - (_center - _e2.transform.position).sqrMagnitude;
        }

        return Math.Sign(@float);
    }

    /// <summary>
    /// Same comparison as the GameObject version, but it uses the entity's view object position.
    /// </summary>
    private static int SortL2R(EntityBase _e1, EntityBase _e2)
    {
        var camRight = GameCamera.instance.camera.transform.right;
        var @float = Vector3.Dot(camRight, _e1.ViewObjectPosition) - Vector3.Dot(camRight, _e2.ViewObjectPosition);
        return Math.Sign(@float);
    }

    private static int SortByDistance(EntityBase _e1, EntityBase _e2, Vector3 _center)
    {
        float @float;
        {
            @float = (_center - _e1.ViewObjectPosition).sqrMagnitude - (_center - _e2.ViewObjectPosition).sqrMagnitude;
        }

        return Math.Sign(@float);
    }
}

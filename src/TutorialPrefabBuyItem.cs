/*
 * Guides the player through buying an entity in the shop and placing it on the map, and finishes
 * once the player owns the required number of that entity. OnBegin works out the target count,
 * subscribes to shop, builder, map and item events, and picks the first state. Most handlers
 * change `state` or `ElementVisible` and then call UpdateStage, which clears the old hints and
 * shows the arrow, hand, message and camera permissions for the current step. State goes from
 * WaitForAvailable or Shopping to Placing when a matching builder is placed, then back to Shopping
 * or on to End in Finisher. OnEnd removes the subscriptions and the temporary objects that OnBegin
 * and UpdateStage create.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;

public class TutorialPrefabBuyItem : TutorialPrefab {
    #region Constants
    public const string Name = "Entities/BuyEntity";

    public const string Description = "Последовательность действий для покупки предмета в магазине";
    #endregion

    #region Editor Vars

    [Header("Base")]
    public EntityData Entity;

    /// <summary>
    /// When true, CanBuy returns false whenever the entity cannot be bought right now. The step
    /// then completes at once in OnBegin, or ends instead of returning to Shopping in Finisher.
    /// </summary>
    public bool QuitIsUnbuyable;

    /// <summary>
    /// Required entity count on the map. If negative number is set, then (Current count - Number). ie. -1 would be to buy one more building.
    /// </summary>
    [Tooltip("Требуемое количество сущностей на карте. Если ввести отрицательное число, то будет (Текущее количество - Число). Т.е. -1 - это купить ещё одно здание.")]
    public int DesiredCount = -1;

    /// <summary>
    /// When true, OnBegin creates a helper transform at PreferedPosition. It anchors the ghost
    /// preview and serves as the hand target.
    /// </summary>
    public bool UsePreferedPosition;

    [VectorPositioner]
    public Vector3 PreferedPosition;
    /// <summary>
    /// Stays null unless UsePreferedPosition is set, so every user of it checks for null first.
    /// </summary>
    private Transform preferedPositionTrans;

    /// <summary>
    /// When true, Finisher replaces the owner's targets with the entity that was just bought.
    /// </summary>
    public bool AutoTarget = true;

    [Header("Text")]
    public StringLocale TextClickShop;

    public StringLocale TextSelectCategory;

    public StringLocale TextSelectSubcategory;

    public StringLocale TextBuyObject;

    public StringLocale TextConfirmBought;

    [HideInInspector]
    public GameObject SpeakerObject;

    [Header("Misc")]
    public bool UnblockOpenPart;

    public bool AutoCloseShop = true;

    /// <summary>
    /// OpenShop opens the shop for the entity at the start. CategorySelect switches to the entity's
    /// category whenever the shop opens.
    /// </summary>
    public OpenType AutoOpen;



    #endregion

    #region Temp vars

    private State state = State.WaitForAvailable;
    /// <summary>
    /// Tracks whether the entity's item is currently in the shop's item list. It is updated by
    /// category changes and by pooled items scrolling in or out.
    /// </summary>
    private bool ElementVisible = true;
    /// <summary>
    /// Looked up once in OnBegin and used for every category and subcategory check in UpdateStage.
    /// </summary>
    private ShopWindow.ShopItemPath path;

    #endregion

    #region Nested type: OpenType

    // ReSharper disable InconsistentNaming
    public enum OpenType { Off, CategorySelect, OpenShop }
    // ReSharper restore InconsistentNaming

    #endregion

    #region Nested type: state

    private enum State {
        /// <summary>
        /// The entity cannot be bought yet. CheckAvailable moves to Shopping on the next item
        /// update that makes it buyable.
        /// </summary>
        WaitForAvailable,
        Shopping,
        /// <summary>
        /// A matching builder has been placed on the map and waits for confirmation.
        /// </summary>
        Placing,
        /// <summary>
        /// Set only by Finisher, just before TryContinue.
        /// </summary>
        End
    }

    #endregion

    #region Builder

    /// <summary>
    /// Set by OnPlaced. The Placing branch of UpdateStage dereferences it, which relies on Placing
    /// being reachable only through OnPlaced.
    /// </summary>
    private EntityBuilder builder;

    #endregion

    #region Events
    /// <summary>
    /// Raised by OnMissplaced with this step's instance name.
    /// </summary>
    public static event Action<string> TutorialPurchaseActionFail;
    #endregion

    protected override string Autoname() {
        return Entity == null ? base.Autoname() : base.Autoname() + ": " + Entity.name;
    }

    private int desiredCountTemp;
    protected override void OnBegin() {
        Owner.Targets.Clear();
        Owner.UITargets.Clear();
        
        // A non-positive DesiredCount is taken relative to the current count. Owning 2 with
        // DesiredCount -1 gives 2 - (-1) = 3. DesiredCount 0 gives the current count, so CanBuy
        // fails at once and the step completes. A positive value such as 4 is used as is.
        desiredCountTemp = DesiredCount <= 0 ? Player.Current.Entities.GetEntities(Entity).Count - DesiredCount : DesiredCount;
        
        
        // Must run after desiredCountTemp is set, because CanBuy compares against it.
        if (!CanBuy()) {
            Complete();
            return;
        }
        
        if (UsePreferedPosition && preferedPositionTrans == null){
            preferedPositionTrans = new GameObject("temp").transform;
            UpdatePreferedPosition();
        }
        // Cleared so that a builder from an earlier run cannot reach the Placing branch.
        builder = null;
        
        // NotAllowed vetoes drag cancels while camera movement is restricted, which the Placing
        // step sets.
        Map.BeforeDragCancel += NotAllowed;
        EntityBuilder.OnGlobalPlaced += OnPlaced;
        // With a build time, the step finishes when placement is confirmed; otherwise it finishes
        // when the entity is built. Both paths lead to OnBuilt.
        if (Entity.GetBuildTime(Player.Current) > 0)
            EntityBuilder.OnGlobalConfirm += OnBought;
        else
            EntityBuilder.OnGlobalBuilt += OnBuilt;
        
        ShopWindow.instance.OnThisOpened += OnShopOpen;
        ShopWindow.instance.OnThisClosed += UpdateStageIfNotBuying;

        ShopWindow.OnCategoryChanged += OnCategoryChanged;
        ShopWindow.OnSubcategoryChanged += OnCategoryChanged;

        Player.Current.Items.ItemsUpdatedEvent += CheckAvailable;
        Map.BeforeDragCancel += OnMissplaced;

        state = (EntityData.CanBuyResult)Entity.CanBuy(Player.Current) == EntityData.CanBuyResult.Success ? State.Shopping : State.WaitForAvailable;

        path = ShopWindow.instance.GetItemPath(Entity);

        AddStage<TutorialActionPause>(-1);

        if (AutoOpen == OpenType.OpenShop)
            ShopWindow.Show(Entity);

        // Runs after every subscription is in place, so the first hints match the current shop
        // state.
        UpdateStage();
    }

    /// <summary>
    /// A shop close while an object is dragged on the map does not redraw the hints. Any other
    /// close re-evaluates the shop step.
    /// </summary>
    private void UpdateStageIfNotBuying(){
        if (Map.instance.CurrenltyDragged == null)
            UpdateStage();
    }

    private void OnCategoryChanged(){
        ElementVisible = ShopWindow.instance.items.Find(Match, false) != null;
        UpdateStage();
    }

    /// <summary>
    /// Predicate for the item search. It casts each item to ShopItem.InfoBase and matches by
    /// reference to Entity.
    /// </summary>
    private bool Match(object _o){
        ShopItem.InfoBase i = (ShopItem.InfoBase)_o;
        return i.Data == Entity;
    }

    private void OnShopOpen() {
        if (AutoOpen == OpenType.CategorySelect){
            ShopWindow.instance.changeCategory(Entity);
        }
    }

    /// <summary>
    /// Reverses every subscription from OnBegin and UpdateStage, destroys the helper transform with
    /// any ghost under it, and resets the camera to the closest zoom.
    /// </summary>
    protected override void OnEnd(){
        if (preferedPositionTrans != null)
            Destroy(preferedPositionTrans.gameObject);
        
        if (AutoCloseShop)
            ShopWindow.instance.Close();

        UITutorialInterface.Hide();
        FloatingGUI.Hide(Root);

        EntityBuilder.OnGlobalPlaced -= OnPlaced;
        EntityBuilder.OnGlobalConfirm -= OnBought;
        EntityBuilder.OnGlobalBuilt -= OnBuilt;
        Map.BeforeDragCancel -= NotAllowed;

        ShopWindow.instance.OnThisOpened -= OnShopOpen;
        ShopWindow.instance.OnThisClosed -= UpdateStageIfNotBuying;

        ShopWindow.OnCategoryChanged -= OnCategoryChanged;
        ShopWindow.OnSubcategoryChanged -= OnCategoryChanged;

        Player.Current.Items.ItemsUpdatedEvent -= CheckAvailable;
        Map.BeforeDragCancel -= OnMissplaced;
        ShopWindow.instance.items.OnItemHide -= OnTargetHidden;
        ShopWindow.instance.items.OnItemShow -= OnTargetShown;
        GameCamera.instance.Zoom(GameCamera.ZoomLevel.Closest);
    }

    /// <summary>
    /// Returns false once the target count is reached, for example owning 3 of a target of 3. With
    /// QuitIsUnbuyable, it also returns false when the entity is not currently buyable.
    /// </summary>
    private bool CanBuy(){
        if (Player.Current.Entities.GetEntities(Entity).Count >= desiredCountTemp)
            return false;
        
        if (QuitIsUnbuyable && (EntityData.CanBuyResult)Entity.CanBuy(Player.Current) != EntityData.CanBuyResult.Success)
            return false;

        return true;
    }

    /// <summary>
    /// Acts only while waiting. Its parameters are ignored, so any change to the player's items
    /// rechecks availability.
    /// </summary>
    private void CheckAvailable(int _pId, int _pCount, StatisticTag pStatisticTag){
        if (state != State.WaitForAvailable)
            return;

        if ((EntityData.CanBuyResult)Entity.CanBuy(Player.Current) == EntityData.CanBuyResult.Success) {
            state = State.Shopping;
            UpdateStage();
        }
    }

    protected override StateRes OnStageChangedLast(){
        UITutorialInterface.Hide(false);
        return StateRes.Continue;
    }

    /// <summary>
    /// Unassigned strings show nothing. OverHead falls back to TopLeft when any window is open. A
    /// bubble over the target is used only for OverHead with a resolved target; otherwise the
    /// tutorial panel is anchored to the target or to SpeakerObject.
    /// </summary>
    private void ShowMessage(StringLocale _str, UITutorialInterface.TutorialPosition _position = UITutorialInterface.TutorialPosition.Top){
        if (!_str.IsAssigned())
            return;

        if (_position == UITutorialInterface.TutorialPosition.OverHead && GUIManager.Instance.AnyWindowsOpened())
            _position = UITutorialInterface.TutorialPosition.TopLeft;

        EntityBase target = BubbleDialog.GetTarget(Targets.First(), SpeakerObject);

        if (_position == UITutorialInterface.TutorialPosition.OverHead && target != null)
            BubbleDialog.Show(target, Root, _str, false, false, null);
        else
            UITutorialInterface.Show(_str, null, _position, false, target == null ? (UnityEngine.Object)SpeakerObject : target);
    }

    // ReSharper disable once CyclomaticComplexity
    private void UpdateStage(){
        // Events can still arrive after completion, and redrawing then would bring back hints.
        if (IsComplete)
            return;

        // Every call clears all hints and camera permissions first, so each branch below only has
        // to draw its own step.
        UITutorialInterface.Hide();
        BubbleDialog.Hide(Root);
        FloatingGUI.Hide(Root);
        GameCamera.Disallow(this);
        // The item show and hide handlers are attached again only in the item-list branch, so they
        // react only while that list is the active step.
        ShopWindow.instance.items.OnItemHide -= OnTargetHidden;
        ShopWindow.instance.items.OnItemShow -= OnTargetShown;

        switch (state){
            case State.WaitForAvailable:
            case State.Shopping:
                // The shop is closed or still loading, so point at the shop button.
                if (!ShopWindow.instance.IsOpened || ShopWindow.instance.isLoading) {
                    ShowPosition(false);
                    ShowMessage(TextClickShop, UITutorialInterface.TutorialPosition.OverHead);
                    FloatingGUI.ArrowShow(Root, ShopButton.Instance.transform, Vector3.right);
                    GameCamera.Allow(this, UnblockOpenPart ? GameCamera.Restrictions.TutorialRestrictions : GameCamera.Restrictions.None, null, ShopButton.Instance.gameObject);
                }
                else if (!ShopWindow.instance.IsCategorySelected(path)) {
                    // The shop is open but the entity's category is not selected, so point at that
                    // category.
                    ShowPosition(false);
                    ShowMessage(TextSelectCategory, UITutorialInterface.TutorialPosition.TopRight);
                    GameObject category = ShopWindow.instance.GetCategoryObject(path).gameObject;
                    FloatingGUI.ArrowShow(Root, category.transform, Vector3.right);
                    GameCamera.Allow(this, GameCamera.Restrictions.None, null, category);
                }
                else if (!ShopWindow.instance.IsSubcatSelected(path)) {
                    ShowPosition(false);
                    Button subcat = ShopWindow.instance.GetSubcategoryObject(path);
                    ShowMessage(TextSelectSubcategory, UITutorialInterface.TutorialPosition.TopRight);
                    FloatingGUI.ArrowShow(Root, subcat.transform, Vector3.right);
                    GameCamera.Allow(this, GameCamera.Restrictions.None, null, subcat.gameObject);
                }
                else {
                    ShopWindow.instance.items.OnItemHide += OnTargetHidden;
                    ShopWindow.instance.items.OnItemShow += OnTargetShown;
                    // When the item is scrolled out of view, only the scroll content is allowed,
                    // so the player can scroll to it. OnTargetShown then redraws.
                    if (ElementVisible) {
                        GUIItem item = ShopWindow.instance.GetItemObject(path);
                        // Leaves the hints cleared if the item object is not available yet.
                        if (item == null)
                            return;
                        Transform t = item.transform;
                        FloatingGUI.HandBegin(Root, t, Easing.easeInOutBack);

                        // The hand runs from the shop item to an existing entity of the parent
                        // type if there is one. Otherwise it runs to the preferred position, or to
                        // a fixed offset from the item when there is none.
                        List<EntityBase> sametypeEn = Player.Current.Entities.GetEntities(Entity.GetParent(Player.Current));

                        if (sametypeEn.Count == 0){
                            if (preferedPositionTrans == null)
                                FloatingGUI.HandAppend(Root, t, null, new Vector3(3, -1));
                            else{
                                ShowPosition(true);
                                GameCamera.instance.Show(PreferedPosition);
                                GameCamera.instance.Zoom(GameCamera.ZoomLevel.Closest);
                                FloatingGUI.HandAppend(Root, preferedPositionTrans);
                            }
                        }
                        else{
                            GameCamera.instance.Show(sametypeEn[0].ViewObjectWorldPosition);
                            FloatingGUI.HandAppend(Root, sametypeEn[0].ViewObjectTransform);
                        }

                        // Both the item and its parent stay interactive.
                        GameCamera.Allow(this, GameCamera.Restrictions.None, null, t.gameObject, t.parent.gameObject);

                        ShowMessage(TextBuyObject, UITutorialInterface.TutorialPosition.TopRight);
                    }
                    else {
                        GameCamera.Allow(this, GameCamera.Restrictions.None, null, ShopWindow.instance.items.Scroller.content.gameObject);
                    }
                }
                break;
            // Shows the ghost and a hand from the dragged object to its suggested spot.
            // Restricting Move here also makes NotAllowed block drag cancels.
            case State.Placing:
                ShowMessage(TextConfirmBought);
                ShowPosition(true);
                if (Map.instance.CurrenltyDragged != null){
                    FloatingGUI.HandBegin(Root, Map.instance.CurrenltyDragged.transform, Easing.easeInOutBack);

                    List<EntityBase> sametypeEn = Player.Current.Entities.GetEntities(Entity.GetParent(Player.Current));
                    if (sametypeEn.Count == 0){
                        if (preferedPositionTrans != null)
                            FloatingGUI.HandAppend(Root, preferedPositionTrans);
                    }
                    else
                        FloatingGUI.HandAppend(Root, sametypeEn[0].ViewObjectTransform);

                }
                    
                GameCamera.Allow(this, GameCamera.Restrictions.Zoom | GameCamera.Restrictions.Move, builder, builder.ViewObject.BubbleNode.gameObject);
                    
                break;
        }
    }


    /// <summary>
    /// Pooled list items fire this as they scroll in. Only the item for Entity changes visibility
    /// and triggers a redraw.
    /// </summary>
    private void OnTargetShown(IPooledScrollPanelItem _pooledScrollPanelItem) {
        ShopItem.InfoBase i = (ShopItem.InfoBase)_pooledScrollPanelItem.Data;
        if (i.Data == Entity){
            ElementVisible = true;
            UpdateStage();
        }
    }

    private void OnTargetHidden(IPooledScrollPanelItem _pooledScrollPanelItem) {
        ShopItem.InfoBase i = (ShopItem.InfoBase)_pooledScrollPanelItem.Data;
        if (i.Data == Entity){
            ElementVisible = false;
            UpdateStage();
        }
    }

    #region State methods
    /// <summary>
    /// Ignores other entities. It keeps the builder, enters Placing and moves the helper transform
    /// to free space for this builder's map object.
    /// </summary>
    private void OnPlaced(EntityBuilder _entityBuilder){
        if (_entityBuilder.Entity != Entity)
            return;

        builder = _entityBuilder;
        GameCamera.Disallow(this);
        state = State.Placing;
        UpdatePreferedPosition(_entityBuilder);
        UpdateStage();
    }

    /// <summary>
    /// Adapts the confirm event's signature to OnBuilt.
    /// </summary>
    private void OnBought(EntityBuilder _entityBuilder, bool _b){
        OnBuilt(_entityBuilder, _b);
    }

    /// <summary>
    /// Accepts either a builder, matched by its Entity, or a built entity, matched by its
    /// EntityData.
    /// </summary>
    private void OnBuilt(EntityBase _entityBase, bool _b){
        if (_entityBase is EntityBuilder){
            if (((EntityBuilder)_entityBase).Entity != Entity)
                return;
        }
        else if (_entityBase.EntityData != Entity)
            return;

        Finisher(_entityBase, _b);

    }

    #endregion

    #region Callbacks
    /// <summary>
    /// Raises the fail event only when arg2 is true, something is being dragged, and it is an unset
    /// builder of this entity.
    /// </summary>
    private void OnMissplaced(ref bool agr1, bool arg2) {
        if (!arg2 || Map.instance.CurrenltyDragged == null) //the building hasn't been confirmed OR no building was dragged
            return;

        EntityBuilder eb = Map.instance.CurrenltyDragged.data.Entity as EntityBuilder; //is this a building?
        if (eb == null || eb.IsSet || !eb.Entity.Equals(Entity))
            return;

        TutorialPurchaseActionFail.Execute(instanceName);
    }

    /// <summary>
    /// A cancelled purchase returns to Shopping. A successful one either continues shopping while
    /// more are needed, or moves the entity near PreferedPosition and ends the step.
    /// </summary>
    private void Finisher(EntityBase _target, bool _success){
        ShowPosition(false);
        if (!_success){
            Debug.Log("It was cancelled! Damn it!");
            state = State.Shopping;
            UpdateStage();
            return;
        }
        
        if (AutoTarget){
            Owner.Targets.Clear();
            Owner.Targets.Add(_target);
        }

        if (CanBuy()){
            state = State.Shopping;
            UpdateStage();
        }
        else{
            ComponentMapObjectData mod = _target.GetData<ComponentMapObjectData>();
            Vector3 delta = PreferedPosition - _target.ViewObjectWorldPosition;
            // The plain distance is compared with 0.75 of the footprint's horizontal diagonal. A
            // MapSize of (4, y, 2) gives about 4.47 × 0.75 ≈ 3.35. If the entity lies within that
            // distance and free space is found, it is moved there.
            float distSqr = delta.magnitude;
            Vector3 size = mod.MapSize.SetY(0);
            if (distSqr <= size.magnitude*0.75f && Map.FindFreeSpace(mod.mapObject, PreferedPosition, out Vector3 freePosition))
                _target.ViewObjectWorldPosition = freePosition;
            state = State.End;
            TryContinue();
        }
    }
    #endregion

    #region Utility
    /// <summary>
    /// Builds a faded, still preview of the entity under the helper transform. The child-count
    /// check keeps it to a single copy, and hiding destroys the first child.
    /// </summary>
    private void ShowPosition(bool _isVisible) {
        if (preferedPositionTrans == null)
            return;
        
        
        if (_isVisible){
            if (preferedPositionTrans.childCount > 0)
                return;
            
            GameObject o = Instantiate(Entity.prefab);
            foreach (IEntityView v in o.GetComponentsInChildren<IEntityView>())
                v.Init(null, Entity);

            Transform t = o.transform;
            t.SetParent(preferedPositionTrans, false);
            t.localPosition = Vector3.zero;
            Animator anim = o.GetComponentInChildren<Animator>();
            if (anim != null)
                anim.enabled = false;

            ParticleSystem[] particles = o.GetComponentsInChildren<ParticleSystem>(true);
            foreach (ParticleSystem p in particles)
                p.enableEmission = false;

            SpriteRenderer[] sprites = o.GetComponentsInChildren<SpriteRenderer>(true);
            foreach (SpriteRenderer sprite in sprites){
                Color c = sprite.color;
                // 20% opacity marks the preview as a placeholder.
                c.a = 0.2f;
                sprite.color = c;
            }
        }
        else if(preferedPositionTrans.childCount > 0)
            Destroy(preferedPositionTrans.GetChild(0).gameObject);
    }

    /// <summary>
    /// With an entity, the position comes from a free-space search for its map object around
    /// PreferedPosition. Without one, PreferedPosition is snapped to the nav grid using the
    /// entity's configured size.
    /// </summary>
    private void UpdatePreferedPosition(EntityBase _entityBuilder = null){
        if (preferedPositionTrans == null)
            return;
        
        Vector3 pos = PreferedPosition;
        if (_entityBuilder != null)
            Map.FindFreeSpace(_entityBuilder.GetData<ComponentMapObjectData>().mapObject, pos, out pos, 8);
        else
            pos = Map.SnapToNavGrid(pos, Entity.GetSettings<ComponentMapObjectSettings>().Size);
        preferedPositionTrans.position = pos;

    }

    /// <summary>
    /// Vetoes a drag cancel while the camera's Move restriction is active.
    /// </summary>
    private void NotAllowed(ref bool _isAllowed, bool _isFailed){
        if ((GameCamera.GetRestrictions() & GameCamera.Restrictions.Move) > 0)
            _isAllowed = false;
    }

    #endregion
}

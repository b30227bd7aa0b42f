/*
 * Confirms the placement of an entity being dragged on the map. StartBuy opens the window, creates
 * a draggable for the bought entity and shows its price. The OK, cancel, flip and storage buttons
 * drive Map's drag, and the window closes when the map finalizes the drag or a button's call
 * succeeds. Closing accepts whatever drag remains, clears the entity, releases the camera and
 * hides foundations. Edit mode toggles the foundation display by swapping the button's listener.
 */
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIConfirmBuyEntity : WindowBase
{

    public Image priceImage;
    public Text priceText;
    public Button revert;
    public Button ok;
    public Button no;
    public Button toStorage;



    [SerializeField]
    private GameObject pricePanel;
    [SerializeField]
    private Button EditModeButton;

    public static UIConfirmBuyEntity instance;

    [HideInInspector]
    public EntityBase _currentEntity;

    protected override void Awake()
    {

        instance = this;

        base.Awake();
        // Each handler closes the window only when the map call returns true.
        if (ok != null)
            ok.onClick.AddListener(() =>
                {
                    if (Map.instance.DragAccept())
                        Close();
                });

        if (no != null)
            no.onClick.AddListener(() =>
                {
                    if (Map.instance.DragCancel())
                        Close();
                });

        if (revert != null)
            revert.onClick.AddListener(() => Map.instance.DoFlip());

        // Reads the dragged entity before cancelling the drag, and closes only if storage accepts
        // it.
        if (toStorage != null)
            toStorage.onClick.AddListener(() =>
                {
                    var entity = Map.instance.CurrenltyDragged.data.Entity;
                    Map.instance.DragCancel(true);
                    if (Player.Current.Entities.AddEntityInStorage(entity, false)) Close();
                });


        if (EditModeButton != null)
            EditModeButton.onClick.AddListener(EditModeOn);
    }

    public override void OnOpen()
    {
        pricePanel.SetActive(true);
        Map.OnDragFinalize += Map_OnDragEnd;
        if (Player.Current.Entities.FoundationsOn)
            EditModeOn();

        // The OK and revert buttons, when present, go to GameCamera.Allow in a separate list with
        // no restrictions.
        var noCameraHidePassList = new System.Collections.Generic.List<GameObject>(2);
        if (ok) noCameraHidePassList.Add(ok.gameObject);
        if (revert) noCameraHidePassList.Add(revert.gameObject);
        GameCamera.Allow(this,GameCamera.Restrictions.None, null, noCameraHidePassList);
        base.OnOpen();
    }

    private void Map_OnDragEnd(MapObject obj)
    {
        Close();
    }

    public override void OnClose()
    {
        Map.OnDragFinalize -= Map_OnDragEnd;
        // Closing commits the drag rather than dropping it.
        Map.instance.DragAccept();
        EndBuy();
        GameCamera.Disallow(this);
        Player.Current.Entities.HideFoundations();
        pricePanel.SetActive(false);
        base.OnClose();
    }

    /// <summary>
    /// Swaps the listener so the next press turns edit mode off.
    /// </summary>
    private void EditModeOn()
    {
        EditModeButton.onClick.RemoveAllListeners();
        EditModeButton.onClick.AddListener(EditModeOff);
        Player.Current.Entities.ShowFoundations(_currentEntity);
    }

    private void EditModeOff()
    {
        EditModeButton.onClick.RemoveAllListeners();
        EditModeButton.onClick.AddListener(EditModeOn);
        Player.Current.Entities.HideFoundations();
        Player.Current.Entities.FoundationsOn = false;
    }

    /// <summary>
    /// When already open, the same entity returns false. A different one replaces _currentEntity
    /// and shows foundations for it again if they were on. The storage button appears only when the
    /// entity's map data is storeable.
    /// </summary>
    public override bool Open(EntityBase _entity)
    {
        if (IsOpened)
        {

            if (_currentEntity == _entity)
                return false;
            Player.Current.Entities.HideFoundations();
            _currentEntity = _entity;
            if (Player.Current.Entities.FoundationsOn)
                EditModeOn();
        }
        else
            _currentEntity = _entity;
        if (IsOpened || base.Open(_entity))
        {
            pricePanel.SetActive(false);

            if (toStorage!=null)
            {
                var d = _entity.GetData<ComponentMapObjectData>();
                 toStorage.gameObject.SetActive(d != null && d.Storeable);
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// Coroutine that waits 0.1 seconds and then calls StartBuy.
    /// </summary>
    public IEnumerator BuyNext(EntityData entity, bool takeMoney)
    {
        yield return new WaitForSeconds(0.1f);
        StartBuy(entity, takeMoney);
    }

    public void StartBuy(EntityData entity, bool takeMoney)
    {
        if (!IsOpened && !TryOpen())
            return;

        _currentEntity = EntityBuilder.CreateDraggable(entity, takeMoney);
        // Removing before adding keeps a single subscription when StartBuy runs while already
        // subscribed.
        Map.OnDragFinalize -= Map_OnDragEnd;
        Map.OnDragFinalize += Map_OnDragEnd;
        // Only purchases that take money show the price panel; they also hide the storage button.
        // The price icon keeps its sprite when the price has no Data.
        if (takeMoney)
        {
            Open();
            pricePanel.SetActive(true);
            if(toStorage!=null)
                toStorage.gameObject.SetActive(false);

            var price = EntityHelper.Price(entity);
            priceText.text = price.Count.ToString();
            priceImage.sprite = price.Data != null ? price.Data.icon : priceImage.sprite;
        }
    }

    public void EndBuy()
    {
        _currentEntity = null;
    }
}

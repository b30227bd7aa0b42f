/*
 * A window that offers to enlarge a storage, showing its fill, its size after the upgrade and the
 * upgrade price. The static Show overloads take a storage directly or pick one with
 * GetStorageTight for the items being added, find the scene entity tagged with the storage's name
 * to use as the payment's target object, and open the window. TryOpen refuses when there is no
 * storage, OnOpen fills the title and price list, and OnClose drops the storage, so each opening
 * needs a new Show.
 */
using Mimenia.SDK.GUI;
using static Mimenia.SDK.Items.PlayerItems;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using Mimenia.SDK.Plugins;
using Mimenia.SDK.Items;

public class UIExtendStorageInterface : WindowBase
{
    [SerializeField] private Button closeButton;
    [SerializeField] private Button extendButton;
    [SerializeField] private SpriteToggle extendButtonTick;

    [SerializeField] private UIValueSlider progressBar;
    [SerializeField] private Text text;
    [SerializeField] private GUIList items;

    [SerializeField, Header("Title")] private Text storeName;
    private Storage TargetStorage;
    private UnityEngine.GameObject TargetStorageObject;

    private const string locale_key = "storage_upgrade";

    protected override void Awake()
    {
        closeButton.onClick.AddListener(Close);
        extendButton.onClick.AddListener(ExtendStorageButton);
        base.Awake();
    }

    void ExtendStorageButton()
    {
        ExtendStorage(TargetStorage);
        Close();
    }

    /// <summary>
    /// When TryUpgrade fails, the shortage purchase flow runs and its success callback calls this
    /// method again for the same storage; on success the storage window animates from the old size
    /// to the new one.
    /// </summary>
    void ExtendStorage(Storage _storage)
    {
        int oldSize = _storage.Size;
        if (!_storage.TryUpgrade())
        {
            Payment.PurchaseShortage(TargetStorage.UpgradePrice(), StatisticTag.SLOTBUY,
                () =>
                {
                    ExtendStorage(_storage);
                },
                ShowBank, TargetStorageObject);
        }
        else
        {
            UINewStorage.Show(_storage).ShowUpdateAnimation(oldSize, _storage.Size);
        }
    }

    void ShowBank()
    {
        UIBank.ShowGem(StatisticTag.SLOTBUY);
    }

    public static void Show(Storage _storage)
    {
        var window = GUIManager.Instance.GetWindow<UIExtendStorageInterface>();

        window.TargetStorage = _storage;

        // Reset first so a previous storage's object is not kept when no matching entity is found.
        window.TargetStorageObject = null;
        if (_storage != null)
        {
            var se = _storage.Owner.Player.Entities.GetEntity(_storage.StorageName.Tag);
            if(se != null)
                window.TargetStorageObject = se.ViewGameObject;
        }

        window.Open();

        Debug.Log("UIExtendStorageInterface Show:");
    }

    public static void Show(Item _itemAdding)
    {
        var storage = Mimenia.SDK.Player.Current.Items.GetStorageTight(_itemAdding.id, (int)_itemAdding.Count, ProcessMethod.SERVER);
        Show(storage);
    }

    public static void Show(IList<Item> _itemsAdding)
    {
        var storage = Mimenia.SDK.Player.Current.Items.GetStorageTight(_itemsAdding, ProcessMethod.SERVER);
        Show(storage);
    }

    void LoadItems(bool open = false)
    {
        if (open || TargetStorage == null)
            Open();
        // A null storage ends in Close before any rows are built.
        if (TargetStorage == null)
        {
            Close();
            return;
        }

        this.items.Clear(0);

        this.progressBar.SetWithoutAnimation(TargetStorage.CurrentAmount, TargetStorage.Size);
        this.text.text = Language.Get(locale_key, TargetStorage.NextSize.ToString());

        int i = 0;
        var stg = this.TargetStorage;
        bool activeButton = true;
        // Each price item gets a buy row whose callback reopens this window for the local stg,
        // which holds the storage even after TargetStorage is cleared on close; a single item the
        // player cannot pay turns the extend tick off.
        foreach (Item item in TargetStorage.UpgradePrice())
        {
            ((BuyItemPrefab)this.items.getElement(i, true)).Init(item, () => { Show(stg); }, StatisticTag.SLOTBUY, TargetStorageObject);
            i++;
            if (!Mimenia.SDK.Player.Current.Items.CanRemoveItem(item))
                activeButton = false;
        }

        extendButtonTick.Active = activeButton;
    }

    protected override bool TryOpen()
    {
        return TargetStorage != null;
    }

    public override void OnOpen()
    {
        storeName.text = TargetStorage.StorageName.Text;

        LoadItems();
        Debug.Log("UIExtendStorageInterface OnOpen:" + this);
    }

    public override void OnClose()
    {
        base.OnClose();
        TargetStorage = null;
        Debug.Log("UIExtendStorageInterface OnClose:" + this);
    }
}

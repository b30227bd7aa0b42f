using UnityEngine;

/// <summary>
/// Tells the player that the town needs more people, and can lead to the houses in the shop.
/// </summary>
public class NeedPeopleMessages : MonoBehaviour
{
    public static NeedPeopleMessages Instance;

    [SerializeField] private string messageTag = "need_people";

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Shows the message; with _openShop the shop opens on the houses too.
    /// </summary>
    public void Show(bool _openShop)
    {
        SoaringText.instance.Init(Language.Get(messageTag));
        if (_openShop)
            ShopWindow.Show(Mimenia.SDK.Entities.EntityCategory.House);
    }
}

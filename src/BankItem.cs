using UnityEngine.UI;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.IAP;

public class BankItem : GUIItem
{

    [SerializeField]
    Image typeImage;
    [SerializeField]
    Image itemImage;
    [SerializeField]
    GameObject badgePlace;
    [SerializeField]
    Text countText;
    [SerializeField]
    Text priceText;

    private GameObject badge;
    private int id;
    private VirtualGood good;

    public void Init(int id, VirtualGood _good, Sprite typeSprite, Sprite itemSprite, GameObject badgePrefab, string price, int amount)
    {
        good = _good;

        typeImage.sprite = typeSprite;
        itemImage.sprite = itemSprite;
        itemImage.transform.localPosition = Vector3.zero;

        // A row reused by its list drops the badge of its last load. The badge is optional; a null
        // prefab places nothing.
        Destroy(badge);
        if (badgePrefab != null)
        {
            badge = Instantiate(badgePrefab);
            badge.transform.SetParent(badgePlace.transform, false);
        }

        priceText.text = price;
        countText.text = amount.ToString();
    }

    /// <summary>
    /// Buys the good from the last Init; before Init it is null.
    /// </summary>
    public void OnClick()
    {
        Bank.Buy(good);
    }

}

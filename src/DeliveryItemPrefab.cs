/*
 * Item row that shows a mark once the player holds enough of the item. Tapping its image button
 * opens the item hint for the item passed to the last Init.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;
public class DeliveryItemPrefab : ItemPrefab
{
    public GameObject Mark;
    [SerializeField]
    protected Button ImageButton;
    Mimenia.SDK.Items.Item Item;

    private void Awake()
    {
        // Without a button it logs a warning with the object's name and adds no tap handler.
        if (ImageButton == null)
        {
            Debug.LogWarning("нет кнопки " + gameObject.name);
            return;
        }

        ImageButton.onClick.AddListener(()=> 
        { 
            // Reads Item when tapped, so the hint always matches the latest Init; before any Init
            // it is null.
            GUIManager.Instance.GetWindow<UIItemHInt>().Init(Item);
        });
    }

    public override void Init(Mimenia.SDK.Items.Item component)
    {
        Item = component;

        int count = (int)component.Count;
        int needCount = Player.Current.Items.ItemCount(component.id);
        
        // E.g. 4 required and 6 held shows the mark; 4 required and 3 held hides it.
        Mark.SetActive(needCount >= count);
        
        base.Init(component);
    }
}

using Mimenia.SDK;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The hint of a recipe: the product and, per component, how many are needed against how many
/// the player has.
/// </summary>
public class UIReceipeHint : WindowBase
{
    [SerializeField] private Text titleText;
    [SerializeField] private Image icon;
    /// <summary>
    /// One ItemPrefab row per component.
    /// </summary>
    [SerializeField] private GUIList components;

    public void Init(ItemCraftData _recipe)
    {
        if (_recipe == null || _recipe.Item.Data == null)
            return;
        titleText.text = _recipe.Item.Data.name.CapitalLocalize();
        icon.sprite = _recipe.Item.Data.icon;
        components.Clear();
        for (int i = 0; i < _recipe.Components.Count; i++)
            ((ItemPrefab)components.getElement(i)).Init(_recipe.Components[i]);
        Open();
    }
}

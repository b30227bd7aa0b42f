/*
 * Describes an item entry: its price, tags, quest and level requirements, and crafting recipe.
 * Tags are bits in TagMask whose positions come from ItemDatabase.Tags. The recipe is created
 * lazily with this item as its output, and an entity's job-queue settings can supply their own
 * recipe instead. CanBeProduced checks a player against the quest and recipe level, and the craft
 * flags come from category settings in ItemDatabase.
 */
using Mimenia.SDK.Items;
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;
using Player = Mimenia.SDK.Player;

[Serializable]
public class ItemData : DatabaseEntry
{
    /// <summary>  Item category  </summary>
    public ItemCategory Category;
    /// <summary>Basic price</summary>
    public Int32 BasicPrice;
    /// <summary>Exp on use</summary>
    public Single ExpOnUse;
    /// <summary> Определение набора тегов (битовое поле). <see cref="ItemDatabase.Tags" /> </summary>
    public Int32 TagMask;
    /// <summary> Необходимый квест, чтобы скрафтить или купить предмет </summary>
    public QuestData QuestRequired;
    /// <summary> Беззесовость </summary>
    public bool Weightless = false;
    /// <summary> Минимальный уровень игрока для доступности предмета</summary>
    public int Level;
    /// <summary>
    /// Рецепт конструирования.
    /// </summary>
    [SerializeField]
    private ItemCraftData recipe;

    #region Infos

    public bool GotTag(string _tag)
    {
        // A tag's position in ItemDatabase.Tags is its bit: index 3 tests mask bit 8. An unknown
        // tag returns false.
        Int32 pIndex = ItemDatabase.instance.Tags.IndexOf(_tag);
        if (pIndex < 0) return false;
        return (TagMask & (1 << pIndex)) > 0;
    }

    #endregion Infos

    #region CraftingInfo
    public ItemCraftData Recipe
    {
        get
        {
            // Created on first read with a count of 1; every read also points the recipe's item
            // back to this entry.
            if (recipe == null)
            {
                recipe = new ItemCraftData
                {
                    //сделал ленивой, теперь в эдиторе не заводится рецепт товара вместо прихода
                    Item = new Item(this, 1)
                };
            }
            recipe.Item.Data = this;
            return recipe;
        }
        set { recipe = value; }
    }

    public ItemCraftData GetRecipe()
    {
        return Recipe;
    }

    /// <summary>
    /// Prefers the entity's own recipe for this item; otherwise it returns the stored field rather
    /// than the lazy property, so the result can be null.
    /// </summary>
    public ItemCraftData GetRecipe(EntityData _entity)
    {
        ComponentJobQueueSettings settings = _entity.GetSettings<ComponentJobQueueSettings>();
        if (settings == null)
            return recipe;
        ItemCraftData recipeGot = settings.RecipeList.Find(t => t.Item.Data == this);
        return recipeGot ?? recipe;
    }

    public ItemCraftData GetRecipe(EntityBase _data)
    {
        return GetRecipe(_data.EntityData);
    }

    public ItemCraftData GetRecipe(iComponentData _data)
    {
        return GetRecipe(_data.Entity.EntityData);
    }

    /// <summary>
    /// A required quest is satisfied if any quest list has it complete or active.
    /// </summary>
    public bool CanBeProduced(Player pPlayer)
    {
        if (QuestRequired != null)
        {
            Boolean found = false;
            foreach (CBQuestManager.QuestList questList in pPlayer.Quests.AllQuests)
            {
                if (questList.IsComplete(QuestRequired) || questList.GetActive(QuestRequired))
                {
                    found = true;
                    break;
                }
            }

            if (!found)
                return false;
        }

        // Reads the field, so an item that has no recipe yet skips the level check.
        if (recipe != null && recipe.Level > pPlayer.level)
            return false;

        return true;
    }

    #endregion CraftingInfos

    /// <summary>
    /// The soft price converted and rounded up: with SoftToHard 0.1 and BasicPrice 25 the result is
    /// ceil(2.5) = 3.
    /// </summary>
    public Int32 hardPrice
    {
        get { return Mathf.CeilToInt(ItemDatabase.instance.SoftToHard * BasicPrice); }
    }

    /// <summary>
    /// False when the category has no settings entry; craftUsable does the same with
    /// craftComponent.
    /// </summary>
    public bool craftable
    {
        get
        {
            ItemDatabase.CategorySettings setting = ItemDatabase.instance.categorySettings
                                                                .Find(e => e.category == Category);
            return setting != null && setting.craftProduct;
        }
    }

    public bool craftUsable
    {
        get
        {
            ItemDatabase.CategorySettings setting = ItemDatabase.instance.categorySettings
                                                                .Find(e => e.category == Category);
            return setting != null && setting.craftComponent;
        }
    }

    public override List<ScriptableObject> ComponentList()
    {
        return EntityConnections.CategoryComponentList(Category);
    }

    public override string GetCategoryKey()
    {
        return Category.ToString();
    }

    public override byte GetCategoryID()
    {
        return (byte)Category;
    }

    public override void SetCategory(byte _categoryID)
    {
        Category = (ItemCategory)_categoryID;
    }
}

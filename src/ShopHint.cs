/*
 * Fills and shows a hint panel for an entity: a localized name, an icon, and for farm, yard and
 * factory entities a "produce" caption plus one list element per recipe's item icon. Init clears
 * the list before refilling it and then activates the object. Hide plays the "Hide" state and
 * deactivates the object after half a second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.Entities;

public class ShopHint : MonoBehaviour
{
    [SerializeField]
    private GUIList descriptionItems;

    [SerializeField]
    private Image hintIcon;

    [SerializeField]
    private Text hintName;

    [SerializeField]
    private Text hintText;

    [SerializeField]
    private Animator animator;

    public void Init(EntityData entity)
    {
        descriptionItems.Clear();

        hintName.text = entity.name.Localize();
        hintIcon.sprite = entity.icon;

        hintText.enabled = false;

        // Other categories leave the caption hidden and the list empty.
        switch(entity.Category)
        {
            case EntityCategory.Farm:
            case EntityCategory.Yard:
            case EntityCategory.Factory:
                int i = 0;

                ComponentJobQueueSettings set = null;

                if(entity.Category == EntityCategory.Yard)
                {
                    // Yard entities read their recipes from the entity stored under the "animal"
                    // filter value, not from themselves.
                    EntityData animal = Mimenia.SDK.FilterValues.GetValue<EntityData>(entity, "animal", null);
                    set = animal.GetSettings<ComponentJobQueueSettings>();
                }
                else
                {
                    set = entity.GetSettings<ComponentJobQueueSettings>();
                }

                hintText.text = "produce".Localize();
                hintText.enabled = true;

                if(set.RecipeList != null && set.RecipeList.Count > 0)
                {
                    foreach(var r in set.RecipeList)
                    {
                        // Elements are requested by consecutive index, so three recipes fill slots
                        // 0, 1 and 2.
                        HintItemPrefab hi = (HintItemPrefab)descriptionItems.getElement(i++, true);
                        hi.Init(r.Item.Data.icon);
                    }
                }

                break;
        }

        gameObject.SetActive(true);
    }

    public void Hide()
    {
        if(gameObject.activeSelf)
        {
            // Stopping earlier coroutines means a repeated Hide restarts the half-second wait
            // instead of running two timers.
            StopAllCoroutines();
            StartCoroutine(PlayAppearence());
        }
    }

    IEnumerator PlayAppearence()
    {
        animator.CrossFade("Hide", 0f);

        yield return new WaitForSeconds(0.5f);

        gameObject.SetActive(false);
    }
}

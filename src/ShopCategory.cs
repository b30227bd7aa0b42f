/*
 * Serializable shop tab data: each category carries an icon, entity categories and subcategories
 * whose entity ids are picked from EntityDatabase.
 */
using Mimenia.SDK.Entities;
using System;
using UnityEngine;

[Serializable]
public class ShopSubCategory
{
    public string name;
    public Sprite icon;

    [Id(typeof(EntityDatabase))]
    public Int32[] entetys;
}

[Serializable]
public class ShopCategory
{
    [HideInInspector]
    public string name;
    public Sprite icon;
    public EntityCategory[] Category;
    public ShopSubCategory[] SubCategories;
}

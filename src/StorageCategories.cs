/*
 * Serializable data for one storage category: a name, an icon and one or more filters holding
 * integer masks for entities and item tags.
 */
using Mimenia.SDK;
using Mimenia.SDK.Items;
using UnityEngine;

[System.Serializable]
public class StorageCategories
{
    public string Name;
    public Sprite Icon;

    [System.Serializable]
    public class Filter
    {
        public int EntityFilter;
        public int ItemFilter;
        public int ItemTagExclude;
        public bool IncludeUntagged;
        public int ItemTagInclude = int.MaxValue;
    }
    public Filter[] Filters = new Filter[1];
}

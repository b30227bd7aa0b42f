using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One entry of a Database (an item, an entity, a quest...): its id, which is its place in the
/// database, its name (the object's name) and icon, its category, and the designer settings of the
/// components its category gives it.
/// </summary>
public abstract class DatabaseEntry : ScriptableObject
{
    public int id;
    public Sprite icon;

    /// <summary>
    /// One settings object per component that needs settings, e.g. a ComponentJobQueueSettings.
    /// </summary>
    [SerializeField]
    private List<ScriptableObject> settings = new List<ScriptableObject>();

    /// <summary>
    /// The components entries of this category have.
    /// </summary>
    public abstract List<ScriptableObject> ComponentList();

    public abstract string GetCategoryKey();

    public abstract byte GetCategoryID();

    public abstract void SetCategory(byte _categoryID);

    /// <summary>
    /// The entry's settings of type T, or null when it has none.
    /// </summary>
    public T GetSettings<T>() where T : class
    {
        foreach (ScriptableObject setting in settings)
        {
            var result = setting as T;
            if (result != null)
                return result;
        }
        return null;
    }

    /// <summary>
    /// A copy of the entry under another id.
    /// </summary>
    public virtual DatabaseEntry Duplicate(int _id)
    {
        DatabaseEntry copy = Instantiate(this);
        copy.name = name;
        copy.id = _id;
        return copy;
    }

    /// <summary>
    /// Drops the component settings, as when the category (and with it the components) changes.
    /// </summary>
    protected void SettingsFree()
    {
        settings.Clear();
    }

    /// <summary>
    /// Marks the entry as edited. Only the editor, which saves edited entries, keeps track of it.
    /// </summary>
    protected void SetChanged()
    {
    }
}

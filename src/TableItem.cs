using System;
using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary>
/// One slot of a building's goods table (ItemTableController): shows the picture of a product in
/// the making or waiting to be collected. The slot can be tapped only while it is clickable.
/// </summary>
public class TableItem : MonoBehaviour
{
    /// <summary>
    /// Show CustomDropSprite for a ready product instead of the table's common picture.
    /// </summary>
    public bool CustomDrop;
    public Sprite CustomDropSprite;
    /// <summary>
    /// Grow through CustomGrowthSprites instead of the table's growth frames.
    /// </summary>
    public bool CustomGrowth;
    public Sprite[] CustomGrowthSprites = new Sprite[0];

    [SerializeField] private SpriteRenderer spriteRenderer;

    [NonSerialized] public ItemTableController Owner;
    /// <summary>
    /// The job or drop this slot shows, or null.
    /// </summary>
    [NonSerialized] public EntityProduction Drop;

    private bool isClickable = true;
    private bool autoScale = true;
    private Vector3 baseScale;
    private bool baseScaleKnown;

    public bool IsClickable
    {
        get { return isClickable; }
        set
        {
            isClickable = value;
            Collider target = GetComponent<Collider>();
            if (target != null)
                target.enabled = value;
        }
    }

    /// <summary>
    /// Whether a picture that appears in an empty slot pops in.
    /// </summary>
    public bool AutoScale
    {
        get { return autoScale; }
        set { autoScale = value; }
    }

    private SpriteRenderer Renderer
    {
        get
        {
            if (spriteRenderer == null)
                spriteRenderer = GetComponent<SpriteRenderer>();
            return spriteRenderer;
        }
    }

    /// <summary>
    /// The product's own picture.
    /// </summary>
    public void Set(EntityDrop _drop)
    {
        Show(_drop != null && _drop.AsItem != null ? _drop.AsItem.icon : null, true);
    }

    public void Set(EntityDrop _drop, Sprite _sprite)
    {
        Show(_sprite, true);
    }

    public void Set(Sprite _sprite)
    {
        Show(_sprite, true);
    }

    /// <summary>
    /// With _immediate the picture changes without popping in.
    /// </summary>
    public void Set(Sprite _sprite, bool _immediate)
    {
        Show(_sprite, !_immediate);
    }

    /// <summary>
    /// Empties the slot.
    /// </summary>
    public void Reset()
    {
        Drop = null;
        Show(null, false);
    }

    private void Show(Sprite _sprite, bool _animate)
    {
        SpriteRenderer target = Renderer;
        if (target == null)
            return;
        bool appears = target.sprite == null && _sprite != null;
        target.sprite = _sprite;
        target.enabled = _sprite != null;
        if (!baseScaleKnown)
        {
            baseScale = transform.localScale;
            baseScaleKnown = true;
        }
        if (_animate && appears && autoScale && gameObject.activeInHierarchy)
            TweenScaleMulti.Begin(gameObject, 0.3f, baseScale, Vector3.one * 0.2f, Vector3.one * 1.1f, Vector3.one);
    }
}

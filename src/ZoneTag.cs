/*
 * Shows the owning area's basic price in a text label, in edit mode too. The label refreshes on
 * start, when Set assigns a new owner, and whenever any area reports unlocking while an owner
 * exists.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ZoneTag : MonoBehaviour
{
    [SerializeField] private Area owner;
    public Vector2 Position = new Vector2(.5f, .5f);
    [SerializeField] private Text price;

    void Start()
    {
        Apply();
    }

    void OnEnable()
    {
        Area.OnGlobalUnlocked += OnUnlocked;
    }

    void OnDisable()
    {
        Area.OnGlobalUnlocked -= OnUnlocked;
    }

    void OnUnlocked(Area _area, bool _b)
    {
        if (owner != null)
            Apply();
    }

    public void Set(Area _area)
    {
        owner = _area;
        Apply();
    }

    private void Apply()
    {
        price.text = owner.BasicPrice.ToString();
    }
}

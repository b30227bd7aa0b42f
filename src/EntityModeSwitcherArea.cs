/*
 * Sets the switcher to mode 1 when the area reports unlocked and to mode 0 otherwise, and listens
 * only while enabled.
 */
using UnityEngine;

public class EntityModeSwitcherArea : MonoBehaviour
{
	public EntityModeSwitcher Switcher;
	public Area               Area;

	void OnEnable()
	{
		if(Area != null)
			Area.OnUnlocked += OnUnlock;
	}

	void OnDisable()
	{
		if(Area != null)
			Area.OnUnlocked -= OnUnlock;
	}

	void OnUnlock(bool _b)
	{
		Switcher.Mode = _b ? 1 : 0;
	}
}

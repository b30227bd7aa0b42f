/*
 * Shows or hides a border object from the state of its Dependencies zones. Awake subscribes Check
 * to each dependency's OnUnlocked event, and OnDestroy unsubscribes it. Because the subscription
 * is made in Awake, a hidden border still receives events and can turn itself back on.
 */
using UnityEngine;

[SelectionBase]
public class AreaBorder : MonoBehaviour
{
	public enum ShowMode
	{
		ShowWhenClosed,
		ShowWhenOpenable,
	}

	public ShowMode Mode;
	public Area[] Dependencies = new Area[0];

	void Awake()
	{
		if (Dependencies != null)
		{
			for (var _i = Dependencies.Length - 1; _i >= 0; _i--)
			{
				if (Dependencies[_i] != null)
				{
					Dependencies[_i].OnUnlocked += Check;
				}
			}
		}
	}

	void OnDestroy()
	{
		if (Dependencies != null)
		{
			for (var _i = Dependencies.Length - 1; _i >= 0; _i--)
			{
				if (Dependencies[_i] != null)
				{
					Dependencies[_i].OnUnlocked -= Check;
				}
			}
		}
	}

	void Check(bool _b)
	{
		Check();
	}

	/// <summary>
	/// ShowWhenClosed keeps the border active while any dependency is locked, and ShowWhenOpenable
	/// keeps it active while any dependency is openable. With no dependencies, both modes hide the
	/// border.
	/// </summary>
	void Check()
	{
		var _active = true;
		switch (Mode)
		{
			case ShowMode.ShowWhenClosed:
				_active = false;
				for (var _i = Dependencies.Length - 1; _i >= 0; _i--)
				{
					if(!Dependencies[_i].Unlocked)
					{
						_active = true;
						break;
					}
				}
				break;
			case ShowMode.ShowWhenOpenable:
				_active = false;
				for (var _i = Dependencies.Length - 1; _i >= 0; _i--)
				{
					if (Dependencies[_i].EnabledForOpen)
					{
						_active = true;
						break;
					}
				}
				break;
			default:
				_active = true;
				break;
		}
		gameObject.SetActive(_active);
	}
}

/*
 * Base components that react to Player.OnVersionChanged only while enabled. They run a hook and
 * apply data packs when a player's version crosses a target version.
 */
using Mimenia.SDK;
using UnityEngine;

public abstract class VCReactor<TPack> : MonoBehaviour where TPack : VCPackBase
{
	public TPack[] Packs = new TPack[0];

	protected virtual void OnEnable()
	{
		Player.OnVersionChanged += CallVersionChanged;
	}

	protected virtual void OnDisable()
	{
		Player.OnVersionChanged -= CallVersionChanged;
	}

	private void CallVersionChanged(Player _player, GameVersion _gameVersion)
	{
		OnVersionChanged();

		foreach (TPack p in Packs)
		{
			// A pack applies when its UpdateTo lies above the player's loaded version and at or
			// below the current one; packs run in array order.
			if (Player.VersionCurrent >= p.UpdateTo && _player.VersionLoaded < p.UpdateTo)
			{
				ApplyPack(_player, p);
			}
		}
	}

	protected virtual void OnVersionChanged()
	{}

	protected virtual void ApplyPack(Player _player, TPack _pack)
	{}
}

public abstract class VCReactor : MonoBehaviour
{
	public GameVersion TargetVersion = GameVersion.Current;

	protected virtual void OnEnable()
	{
		Player.OnVersionChanged += CallVersionChanged;
	}

	protected virtual void OnDisable()
	{
		Player.OnVersionChanged -= CallVersionChanged;
	}

	private void CallVersionChanged(Player _player, GameVersion _gameVersion)
	{
		// Fires only when the version passed with the event is below TargetVersion and the running
		// game has reached TargetVersion.
		if (_gameVersion < TargetVersion && GameVersion.Current >= TargetVersion)
		{
			OnVersionChanged(_player);
		}
	}

	protected virtual void OnVersionChanged(Player _player)
	{}
}

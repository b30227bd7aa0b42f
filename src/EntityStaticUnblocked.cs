/*
 * Clickable static entity that reports its area's level on first selection.
 */
using UnityEngine;

public class EntityStaticUnblocked: EntityStatic {

	protected override void Init() {
		base.Init();
		if (Map != null) {
			var area = AreaManager.FindArea(ViewObjectPosition);
			if (area == null) { return; }
			Map.IsClickableSet(this, true, 2);
			Map.OnSelectFirst += _b => {
				// && binds first, so the level is shown when the player is below a locked area's
				// level, or whenever _b is false.
				if (Player.level < area.Level && !area.Unlocked || !_b) {
					SoaringText.instance.Init((int)area.Level, 1f);
					return true;
				}
				return false;
			};
		}
	}
}

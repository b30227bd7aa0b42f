/*
 * Applies camera restrictions keyed by Owner. Block is called first with Restrictions, then Allow
 * with Permissions and the owner's target lists, passing null for a list whose flag is off; the
 * action completes at once.
 */
using Mimenia.SDK.Tutorial;

public class TutorialActionCtrl : TutorialAction
{
	public const string Name = "Camera/SetRestrictions";

	public const string Description = "Устанавливает ограничения на управление, привязанные к данному туториалу. Они автоматически отменяются в конце туториала.";

	public GameCamera.Restrictions Permissions;

	public GameCamera.Restrictions Restrictions = GameCamera.Restrictions.Everything;

	public bool AllowTargets = true;

	public bool AllowUITargets = true;

	public TutorialActionCtrl()
	{
	}

	protected override void Begin()
	{
		GameCamera.Block((UnityEngine.Object)this.Owner, this.Restrictions);
		GameCamera.Allow((UnityEngine.Object)this.Owner, this.Permissions, (this.AllowTargets ? this.Owner.Targets : null), (this.AllowUITargets ? this.Owner.UITargets : null));
		this.Complete();
	}
}

/*
 * Tutorial step that sets CitizenSpawner.Instance.IsEnabled to its flag, then completes at once.
 */
using UnityEngine;
using Mimenia.SDK.Tutorial;
using Mimenia.SDK.Entities;


public class CitizenSpawnerTutHandle : TutorialAction {
	public const string Name = "CB/CitizenSpawnerStatus";

	public bool IsEnabled = true;

	protected override void Begin() {
		CitizenSpawner.Instance.IsEnabled = IsEnabled;
		Complete();
	}
}

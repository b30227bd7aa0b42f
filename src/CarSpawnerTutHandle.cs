/*
 * Tutorial step that sets CarSpawner.Instance.IsEnabled to its flag and completes at once.
 */
using UnityEngine;
using Mimenia.SDK.Tutorial;
using Mimenia.SDK.Entities;


public class CarSpawnerTutHandle : TutorialAction {
	public const string Name = "CB/CarSpawnerStatus";

	public bool IsEnabled = true;

	protected override void Begin() {
		CarSpawner.Instance.IsEnabled = IsEnabled;
		Complete();
	}
}

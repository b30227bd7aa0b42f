/*
 * Plays a quest's QuestActions stages one after another, in list order. Begin starts the act at
 * the current stage index and subscribes to its stop. OnStop then unsubscribes, advances the index
 * and calls Begin again. When no act is found, Stop resets the index to 0 and raises the stop
 * events. Saving writes the index, the completion flag and every act's own data.
 */
using Mimenia.SDK;
using Mimenia.SDK.Tutorial;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using UnityEngine;

using Debug = UnityEngine.Debug;

public class QuestActionsOrder : MonoBehaviour, ISerializable<JsonObject> {
	public List<QuestActions> Acts = new List<QuestActions>();

	int stage;

	QuestActions active;
	public QuestActions Active { get { return active; } }

	public QuestData OwnerQuest;

	public event Action<QuestActions> OnStartEvent;
	public event Action OnStopEvent;

	public static event Action<string, int, string> onGlobalActionBegin;
	public static event Action<string, int, string> onGlobalActionEnd;

	[NonSerialized] public bool IsComplete;
	public void Begin() {
		if(active != null)
			return;

		active = Acts.Get(stage, null);

		// No act at the index means the sequence has run out, so it ends through Stop.
		if(active == null) {
			Stop();
			return;
		}

		Extensions.Execute(onGlobalActionBegin, name, stage, active.name);
		QuestActions started = active;
		active.OnStopEvent += OnStop;
		active.Orders = this;
		active.Begin();
		// If the act stops during its own Begin, OnStop has already moved on, so OnStartEvent
		// fires only for an act that is still running.
		if(ReferenceEquals(active, started))
			Extensions.Execute(OnStartEvent, started);
	}

	void OnStop(ITutorialStageController _tutorialStageController) {
		_tutorialStageController.OnStopEvent -= OnStop;
		// The end event carries the index of the act that just finished, taken before it is
		// advanced.
		if(active != null)
			Extensions.Execute(onGlobalActionEnd, name, stage, active.name);

		active = null;
		stage++;

		Begin();
	}

	public void Stop() {
		IsLoaded = false;

		// The index is reset before the end event, so this event always reports stage 0;
		// unsubscribing first keeps active.Stop from calling OnStop and advancing.
		stage = 0;
		if(active != null)
		{
			active.OnStopEvent -= OnStop;
			active.Stop();

			Extensions.Execute(onGlobalActionEnd, name, stage, active.name);
		}
		else
		{
			Extensions.Execute(onGlobalActionEnd, name, 0, string.Empty);
		}
		active = null;

		Extensions.Execute(OnStopEvent);
	}

	public void Destroy() {
		// Clearing listeners first means the Stop below notifies no one through OnStopEvent.
		OnStopEvent = null;
		Stop();
		Destroy(gameObject);
	}

	public JsonObject Serialize() {
		// Nothing is saved while no act is running.
		if(ReferenceEquals(active, null))
			return null;
		JsonObject result = new JsonObject();

		result["s"] = stage;

		if(IsComplete)
			result["cmp"] = true;

		JsonArray acts = new JsonArray(Acts.Count);
		foreach(var item in Acts) {
			acts.Add(item.Serialize());
		}

		result["da"] = acts;

		return result;
	}

	public bool IsLoaded { get; private set; }

	public void Deserialize(JsonObject _data) {
		// Becomes true for any non-null data; Stop sets it back to false.
		IsLoaded = !ReferenceEquals(_data, null);

		stage = JSONHelper.Get(_data, "s", 0);
		IsComplete = JSONHelper.Get(_data, "cmp", false);

		// Serialize writes no "d" key; when one is present it goes to the act at the saved index,
		// and then each "da" entry goes to the act at the same position.
		JsonObject active = JSONHelper.Get<JsonObject>(_data, "d");
		QuestActions action;
		if(active != null) {
			action = Acts.Get(stage, null);
			if(action != null)
				action.Deserialize(active);
		}

		JsonArray acts = JSONHelper.Get<JsonArray>(_data, "da");
		if(acts != null) {
			for(int i = 0; i < acts.Count; i++) {
				action = Acts.Get(i, null);

				if(action == null)
					continue;

				action.Deserialize((JsonObject)acts[i]);
			}
		}
	}
}

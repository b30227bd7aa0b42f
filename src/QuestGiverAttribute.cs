/*
 * PropertyAttribute that stores one QuestType, set through its constructor.
 */
using UnityEngine;

public class QuestGiverAttribute :
	PropertyAttribute {

	public QuestGiverAttribute(Mimenia.SDK.Quests.QuestType type) {
		this.type = type;
	}

	// Fields

	public Mimenia.SDK.Quests.QuestType type;
}

/*
 * Holds the quest entries, with a typed id indexer, category filtering and category names. The
 * static instance is taken by the first object constructed, or otherwise read from
 * DataManager.quests on first access.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class QuestDatabase : Database {
	static QuestDatabase instance;

	public static QuestDatabase Instance {
		get {
			if(instance == null) {
				instance = DataManager.quests;
			}
			return instance;
		}
	}

	public QuestDatabase() {
		if(instance == null) {
			instance = this;
		}
	}

	public new QuestData this[int id] => (QuestData)base[id];

	public List<QuestData> GetByCategory(QuestCategory _cat) {
		List<QuestData> res = new List<QuestData>(10);

		// Each entry is cast to QuestData as it is iterated.
		foreach(QuestData item in entries) {
			if(item.Category == _cat)
				res.Add(item);
		}

		return res;
	}

	public override string GetCategory(byte _index) {
		return ((QuestCategory)_index).ToString();
	}
}

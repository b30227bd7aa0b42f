/*
 * A serializable objective base holding a minimum player Level, saved under "l"; loading reads 0
 * when the key is absent, although the field starts at 1.
 */
using Mimenia.SDK;
using System;
using UnityEngine;

[Serializable]
public abstract class Objective : ISerializable<JsonObject> {
	[Tooltip("Уровень  игрока, начиная с которого ему начнет выдаваться данная цель вместо более низкоуровневой.")]
	public int Level = 1;
	public virtual void OnGenerate() { }

	public virtual JsonObject Serialize() {
		JsonObject result = new JsonObject();
		result["l"] = Level;
		return result;
	}

	public virtual void Deserialize(JsonObject _data) {
		Level = JSONHelper.Get(_data, "l", 0);
	}
}

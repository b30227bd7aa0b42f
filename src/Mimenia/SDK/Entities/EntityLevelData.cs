/*
 * Serializable container holding one EntityBase prefab reference, editable in the inspector.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	[System.Serializable]
	public class EntityLevelData
	{
		public EntityBase entityLevelPrefab;
	}
}

/*
 * Serializable pairing of an item with its weight value.
 */
using Mimenia.SDK.Items;
using UnityEngine;

[System.Serializable]
public class ItemWeight
{
	[Tooltip("Продукт")]
	public Item Item;           //Продукт
	[Tooltip("Вес")]
	public float Weight;        //Вес
}

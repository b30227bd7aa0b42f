/*
 * Serializable recipe entry pairing an ingredient item with the weight increases it gives possible
 * results.
 */
using Mimenia.SDK.Items;
using UnityEngine;

[System.Serializable]
public class Ingridient
{
	[Tooltip("Список ингридиентов")]
	public Item IngridientItem;     //Ингредиент
	[Tooltip("Величина, на которую увеличится весовой коэффициент результата")]
	public ItemWeight[] ResultWeights;  //Весы результата
}

using System;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;
namespace Mimenia.SDK.Fences
{
	/// <summary>
	/// One fence tile on the pathfinding graph; Fence links it back to the fence that owns it.
	/// </summary>
	public class FenceTile
	{
		public GraphNode Node { get; set; }
		public Direction Direction { get; set;}				// направление забора
		public HouseFence Fence;							// тот самый забор
		public GameObject go{ get; set;}
		public FenceView View {get;set;}					// собственно вьюшка забора
	}

	/// <summary>
	/// A fence of a house; its tiles are filled at runtime and kept out of the inspector.
	/// </summary>
	[Serializable]
	public class HouseFence
	{
		public ushort HouseId;					// Ид дома 
		public int FenceID;						// конкретно ид забора
		[HideInInspector]
		public List<FenceTile> FenceTiles = new List<FenceTile>(); 	// Тайлы забора
	}
}

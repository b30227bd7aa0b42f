/*
 * Holds an ordered array of node transforms and exposes their world positions by index, their
 * count, and a reversed copy.
 */
using UnityEngine;

public class BezierPath : MonoBehaviour
{
	[SerializeField]
	public Transform[] nodes;

	public Vector3 this[int index]
	{
		get{ 
			return nodes[index].position;
		}
	}

	public int count
	{
		get{	
			return nodes.Length;
		}
	}

	public Transform[] reverseNodes
	{
		get
		{
			// A new array is built on each read, so the stored order is left unchanged.
			Transform[] reversedNodes = new Transform[nodes.Length];

			for(int i = 0; i < nodes.Length; i++)
			{
				reversedNodes[i] = nodes[nodes.Length - 1 - i];
			}

			return reversedNodes;
		}
	}
}

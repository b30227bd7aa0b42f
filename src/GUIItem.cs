/*
 * Base component for pooled list entries, holding the entry's position in its owning list and
 * shared colors for good, bad and outline states.
 */
using UnityEngine;

public class GUIItem : MonoBehaviour {
	[HideInInspector]
	public int index;

	public static readonly Color GoodColor = new Color(112/255.0f, 222/255.0f, 058/255.0f);
	public static readonly Color BadColor = new Color(255/255.0f, 042/255.0f, 0/255.0f);
	public static readonly Color DarkOutlineColor = new Color(076/255.0f, 057/255.0f, 044/255.0f);
	public static readonly Color LightOutlineColor = new Color(076/255.0f, 057/255.0f, 044/255.0f);

}

/*
 * Shows one group of GameObjects per integer mode. Refresh deactivates every tracked object and
 * then activates those listed for the current mode. The tracked set is rebuilt in OnValidate as
 * the distinct non-null objects across all modes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EntityModeSwitcher : MonoBehaviour
{
	// Mode indices used by the friend icons (FriendsIcon).
	public enum MODE { NONE, LOADING, IMPORTANT }

	[Candlelight.PropertyBackingField("Mode")]
	[SerializeField]
	int                     mode;
	[SerializeField]
	[HideInInspector]
	GameObject[]            allTracked;

	[SerializeField] public ObjectArray[] ModeObjects = new ObjectArray[0];

    public int Mode
	{
		get
		{
			return mode;
		}
		set
		{
			int old = mode;
			mode = value;
			// Refresh runs only when the value changes, so assigning the current mode does
			// nothing.
			if(old != value)
				Refresh();
		}
	}

	void OnValidate()
	{
		List<GameObject> all = new List<GameObject>();
		for(int i = ModeObjects.Length - 1; i >= 0; i--)
		{
			for(int j = ModeObjects[i].Objects.Length - 1; j >= 0; j--)
			{
				GameObject go = ModeObjects[i][j];
				if(go != null && !all.Contains(go))
					all.Add(go);
			}
		}

		allTracked = all.ToArray();
	}

	public void Refresh()
	{
		// An out-of-range mode logs a warning and leaves every object as it is.
		if(Mode >= ModeObjects.Length || Mode < 0)
		{
			Debug.LogWarning("Mode " + Mode + " is not specified.");
			return;
		}
		// Deactivating everything first lets an object listed under several modes stay active when
		// any of those modes is chosen.
		for(int i = allTracked.Length - 1; i >= 0; i--)
			allTracked[i].SetActive(false);
		for(int i = ModeObjects[Mode].Objects.Length - 1; i >= 0; i--)
		{
			GameObject go = ModeObjects[Mode][i];
			if(go != null)
				go.SetActive(true);
		}
	}

	[System.Serializable]
	public class ObjectArray
	{
		public string        Name = string.Empty;
		public GameObject[]  Objects = new GameObject[0];

		public GameObject this[int _i]
		{
			get{ return Objects[_i]; }
			set{ Objects[_i] = value; }
		}
	}
}

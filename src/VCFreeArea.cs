/*
 * Clears a box-shaped area when the VCReactor base reports a version change for a player. Entities
 * inside the box, except IDs in EntitiesToIgnore, are moved to storage, or destroyed if they are
 * clickers or garbage. Path and road points inside are deleted unless they lie near a listed
 * position. If anything went to storage, LaunchOnTrigger starts for the current player.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Road;
using Mimenia.SDK.Tutorial;
using UnityEngine;

[ExecuteInEditMode]
public class VCFreeArea : VCReactor
{
	public BoxCollider Collider;

	public ushort[] EntitiesToIgnore;

	[Tooltip("Запускать сценку если какая-то сущность была перенесена на склад")]
	public Tutorial LaunchOnTrigger;

	public List<Vector3> RoadsToIgnore = new List<Vector3>();

	public List<Vector3> PathToIgnore = new List<Vector3>();

	protected override void OnVersionChanged(Player _player)
	{
		bool moved = false;
		// ToList copies the entities, so moving or destroying them does not alter the collection
		// being iterated.
		foreach (EntityBase item in _player.Entities.GetEntities().ToList())
		{
			if (!EntitiesToIgnore.Contains(item.ID) && IsInside(item.ViewObjectPosition))
			{
				switch (item.EntityData.Category)
				{
				default:
					_player.Entities.AddEntityInStorage(item, true);
					moved = true;
					break;
				case EntityCategory.Clicker:
				case EntityCategory.Garbage:
					item.Destroy(false, true);
					break;
				}
			}
		}
		List<RoadPoint> list = new List<RoadPoint>();
		foreach (RoadPoint item2 in Path.Instance.Points.Values)
		{
			if (IsInside(item2, PathToIgnore))
			{
				list.Add(item2);
			}
		}
		Path.Instance.Delete(list, true);
		list.Clear();
		foreach (RoadPoint item3 in TheRoad.Instance.Points.Values)
		{
			if (IsInside(item3, RoadsToIgnore))
			{
				list.Add(item3);
			}
		}
		TheRoad.Instance.Delete(list);
		if (moved && (bool)LaunchOnTrigger && _player.IsCurrent())
		{
			LaunchOnTrigger.Begin();
		}
	}

	private bool IsInside(Vector3 _position)
	{
		// The box is centred on the transform position plus the collider centre, using the
		// collider size with no rotation or scale. Without a collider nothing counts as inside.
		return (bool)Collider && _position.IsInside(new Bounds(base.transform.position + Collider.center, Collider.size));
	}

	private bool IsInside(RoadPoint _point, List<Vector3> _ignoreList)
	{
		Vector3 pointToWorld3D = _point.PointToWorld3D;
		foreach (Vector3 item in _ignoreList)
		{
			// A squared distance of 0.2 means within about 0.45 units of an ignore position.
			if ((pointToWorld3D - item).sqrMagnitude <= 0.2f)
			{
				return false;
			}
		}
		return IsInside(pointToWorld3D);
	}

	private void Reset()
	{
		// Picks a child BoxCollider or adds one, and makes it a trigger.
		Collider = GetComponentInChildren<BoxCollider>() ?? gameObject.AddComponent<BoxCollider>();
		Collider.isTrigger = true;
	}
}

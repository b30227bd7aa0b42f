/*
 * Implements IEntityView for a Spine SkeletonAnimation: Init assigns the skeleton asset read from
 * the entity data's "skel" value, then rebuilds it.
 */
using Spine.Unity;
using UnityEngine;
using Mimenia;
using Mimenia.SDK;
using Mimenia.SDK.Entities;

public class SkeletonHandle : MonoBehaviour, IEntityView
{
	public SkeletonAnimation Skeleton;
	

	void Reset()
	{
		Skeleton = GetComponent<SkeletonAnimation>();
	}

	public void Init(EntityBase _base, EntityData _data)
	{
		Skeleton.skeletonDataAsset = _FilterValuesHelper.GetValue<SkeletonDataAsset>(_data, "skel", null);
		Skeleton.Reset();
	}
}

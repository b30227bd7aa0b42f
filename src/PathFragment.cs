/*
 * Draws a single path cell at the local origin with the Path's shared settings, so it looks like
 * one piece of the path. All edit hooks are empty, it costs 0, and Delete ends at once without
 * changing anything.
 */
using System.Collections;
using UnityEngine;
using Mimenia.SDK.Road;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[ExecuteInEditMode]
public class PathFragment : RoadBase
{
    private void Awake()
    {
        Init(new[] { Vector2.zero });
        var settigngs = Path.Instance.Settings;
        ReBuild(true, settigngs);               
    }
    protected override void CheckCross(RoadPoint roadPoint)
    {
    }

    protected override void RefreshFlags()
    {
    }

    protected override void EditModeOn()
    {
    }

    protected override void EditModeOff()
    {
    }

    public override void SetTags(RoadPoint roadPoint)
    {
       
    }

    public override IEnumerator Delete()
    {
        yield break;
    }

    protected override int GetPrice()
    {
        return 0;
    }
}

/*
 * Holds a speed-up window that binds its button in Awake, and a button component that tells
 * whether given entities are targets of an open parent window. GetTargets reads the targets of the
 * open ITargetedWindow among TargetWindows. GotTarget checks lists against them through the static
 * Current.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using JetBrains.Annotations;


using UnityEngine;
using UnityEngine.UI;

public class UISpeedUp : WindowBase
{
    [SerializeField]
    private Button speedUpButton;

    protected override void Awake()
    {
        speedUpButton.onClick.AddListener(SpeedUp);
        base.Awake();
    }

    private void SpeedUp()
    {
    }
}

public class UISpeedUpButton :MonoBehaviour 
{
    public static Action OnShow;
    public static Action OnHide;

    public static UISpeedUpButton Current { get; private set; }

    /// <summary>
    /// Scans TargetWindows from last to first and returns the first non-empty list from an open
    /// window that implements ITargetedWindow. Otherwise it returns a shared empty array, so it
    /// never returns null.
    /// </summary>
    [NotNull]
    public EntityBase[] GetTargets()
    {
        for (int i = TargetWindows.Length - 1; i >= 0; i--)
        {
            if (!TargetWindows[i].IsOpened)
                continue;
            var tgw = TargetWindows[i] as ITargetedWindow;
            if (tgw == null)
                continue;
            var list = tgw.GetTargets();
            if (list != null && list.Length > 0)
                return list;
        }


        return nullList;

    }

    private static readonly EntityBase[] nullList = new EntityBase[0];

    public WindowBase[] TargetWindows;

    /// <summary>
    /// False when there is no Current; otherwise true if any given entity is among the current
    /// targets.
    /// </summary>
    public static bool GotTarget(params EntityBase[] _list)
    {
        if (Current == null)
            return false;

        var t = Current.GetTargets();
        for (int i = _list.Length - 1; i >= 0; i--)
        {
            if (t.Contains(_list[i]))
                return true;
        }
        return false;
    }
    public static bool GotTarget(params iComponentData[] _list)
    {
        if (Current == null)
            return false;

        var t = Current.GetTargets();
        for (int i = _list.Length - 1; i >= 0; i--)
        {
            if (t.Contains(_list[i].Entity))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Fills TargetWindows from the parent windows, including inactive ones.
    /// </summary>
    private void OnValidate()
    {

        TargetWindows = GetComponentsInParent<WindowBase>(true);
    }

    /// <summary>
    /// Clears Current before raising OnHide.
    /// </summary>
    private void OnDisable()
    {
        Current = null;
        OnHide.Execute();
    }


}

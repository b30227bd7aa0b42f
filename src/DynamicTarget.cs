using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Marks a scene object (a building's view, a button, ...) under a name, so tutorials can find it
/// while it is enabled (see TutorialActionSetTargetDynamic).
/// </summary>
public class DynamicTarget : MonoBehaviour
{
    private static readonly List<DynamicTarget> registered = new List<DynamicTarget>();

    public static event Action<DynamicTarget> OnEnabled;
    public static event Action<DynamicTarget> OnDisabled;

    public StringHashed TargetName = new StringHashed(string.Empty);

    /// <summary>
    /// The enabled targets with the given name, in the order they were enabled.
    /// </summary>
    public static List<DynamicTarget> Find(StringHashed _name)
    {
        string name = _name == null ? null : _name.Value;
        return registered.FindAll(t => t.TargetName != null && t.TargetName.Value == name);
    }

    private void OnEnable()
    {
        registered.Add(this);
        OnEnabled.Execute(this);
    }

    private void OnDisable()
    {
        registered.Remove(this);
        OnDisabled.Execute(this);
    }
}

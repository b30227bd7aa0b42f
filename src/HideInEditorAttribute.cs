using System;
using UnityEngine;

/// <summary>
/// The inspector hides the field outside play (it holds state of a running game).
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class HideInEditorAttribute : PropertyAttribute
{
}

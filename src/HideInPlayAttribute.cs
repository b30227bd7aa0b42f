using System;
using UnityEngine;

/// <summary>
/// The inspector hides the field while the game plays (it matters only for setup).
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class HideInPlayAttribute : PropertyAttribute
{
}

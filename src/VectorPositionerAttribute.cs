using System;
using UnityEngine;

/// <summary>
/// The editor offers a handle in the scene to place this Vector3 field.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class VectorPositionerAttribute : PropertyAttribute
{
}

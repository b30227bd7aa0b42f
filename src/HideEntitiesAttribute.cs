using System;
using UnityEngine;

/// <summary>
/// Указывает, что класс и всё содержимое будут скрыты в инспекторе
/// </summary>
[AttributeUsage(
    AttributeTargets.Class, 
    AllowMultiple = false, 
    Inherited = true)]
public class HideEntitiesAttribute : Attribute
{
    /// <summary>
    /// Carries no data; only its presence on a class matters.
    /// </summary>
    public HideEntitiesAttribute() { }
}

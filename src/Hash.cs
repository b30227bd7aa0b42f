using UnityEngine;

/// <summary>
/// Animator parameter and state ids shared by the unit appearances.
/// </summary>
public static class Hash {
    public static readonly int idMove = Animator.StringToHash("Move");
    public static readonly int idIdle = Animator.StringToHash("Idle");
    public static readonly int idIdle1 = Animator.StringToHash("Idle1");
    public static readonly int idIdle2 = Animator.StringToHash("Idle2");
    public static readonly int idIdle3 = Animator.StringToHash("Idle3");
    /// <summary>
    /// A float set to a fresh random value, for animators that pick among variants.
    /// </summary>
    public static readonly int random = Animator.StringToHash("Random");
    public static readonly int idSpeed = Animator.StringToHash("Speed");
}

/*
 * A car appearance that picks both a left/right mirror and an up/down pose from the target
 * direction, measured along the camera's right and up axes.
 */
using UnityEngine;

public class UnitAppearance2DCar : UnitAppearance2D
{
    public StringHashed AnimFwdMove = "edet_levo";
    public StringHashed AnimBackMove = "edet_pravo";
    public StringHashed AnimFwdIdle = "stoit_levo";
    public StringHashed AnimBackIdle = "stoit_pravo";
    protected bool IsDown = true;
    protected Vector3 Up;

    protected override void Awake()
    {
        base.Awake();
        Up = Camera.main.transform.up;
    }

    public override void TurnToward(Vector3 targetPosition)
    {
        Vector3 towards = targetPosition - trans.position;
        float horSpeed = Vector3.Dot(Right, towards);
        float vertSpeed = Vector3.Dot(Up, towards);

        if (Mathf.Abs(horSpeed) >= 0.001f || Mathf.Abs(vertSpeed) >= 0.001f)
        {
            // For example, a target right and below gives IsDown true and Reverted = true XOR
            // false = true. A target right and above gives IsDown false and Reverted = true XOR
            // true = false.
            IsDown = vertSpeed < 0;
            Reverted = (horSpeed > 0) ^ !IsDown;
        }
    }
}

/*
 * A 2D appearance that faces left or right by mirroring the sign of its local x scale. The
 * direction is judged against the main camera's right axis, which is captured in Awake.
 */
using UnityEngine;

public class UnitAppearance2D : UnitAppearance
{
    protected Vector3 Right;

    protected override void Awake()
    {
        base.Awake();
        Right = Camera.main.transform.right;
    }

    public override bool Reverted
    {
        get 
        {
            return trans.localScale.x < 0;
        }
        set 
        {
            Vector3 temp = trans.localScale;
            temp.x = Mathf.Abs(temp.x) * (value ? -1 : 1);
            trans.localScale = temp;
        }
    }

    public override void TurnToward(Vector3 _position)
    {
        // A target on the camera's right gives a positive dot and sets Reverted. Dots within 0.001
        // of zero leave the facing as it was.
        var towards = Vector3.Dot(Right, (_position - trans.position).normalized);
        if (Mathf.Abs(towards) >= 0.001f)
        {
            Reverted = towards > 0;
        }
    }

    /// <summary>
    /// Unlike the base, this override sets no animator speed parameter.
    /// </summary>
    public override void OnMove(Vector3 position, float speed = 1)
    {
        IsMoving = true;
        TurnToward(position);
        TriggerState(Hash.idMove);
    }
}

/*
 * Moves the Unit on this object to the navigation point under an empty screen click, subscribing
 * to the camera event only while enabled and only if a Unit is found.
 */
using UnityEngine;

public class UnitMoveTester : MonoBehaviour
{
    private Unit unit;

    void Awake()
    {
        unit = GetComponent<Unit>();
    }

    void OnEnable()
    {
        if (unit != null)
        {
            GameCamera.OnEmptyClick += EmptyTap;
        }
    }

    void OnDisable()
    {
        if (unit != null)
        {
            GameCamera.OnEmptyClick -= EmptyTap;
        }
    }

    void EmptyTap()
    {
        var pos = GameCamera.instance.ScreenPointToNavCoord();
        unit.Move(pos);
    }
}

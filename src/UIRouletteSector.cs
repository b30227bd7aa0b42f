/*
 * A wheel sector that marks itself as the last one a collider left. On each collision exit it has
 * the previous sector colorize white, records itself in the static field and colorizes green.
 */
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

public class UIRouletteSector : MonoBehaviour
{
    public Image icon;
    public Text text;

    /// <summary>
    /// Static, so one value is shared across all sectors.
    /// </summary>
    public static UIRouletteSector LastCollided;
    public Item myItem;

    void OnCollisionExit2D(Collision2D pCollision)
	{
        if (LastCollided != null)
        {
            LastCollided.Colorize(Color.white);
        }
        
        LastCollided = this;
        Colorize(Color.green);
    }

    void Colorize(Color pColor)
    {

    }
}

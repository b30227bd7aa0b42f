/*
 * A marker component that marks where bubbles attach.
 */
using UnityEngine;

public class BubbleNode : MonoBehaviour
{
    
}

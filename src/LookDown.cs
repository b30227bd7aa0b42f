/*
 * While UIRoulette.rolling is true, resets this object's rotation to identity after each frame's
 * updates.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LookDown : MonoBehaviour
{
    void LateUpdate()
    {
        if (UIRoulette.rolling == true)
        {
            this.transform.rotation = Quaternion.Euler(Vector3.zero);
        }
    }
}

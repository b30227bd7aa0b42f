/*
 * Cycles the image through the Colors array, moving to the next color every timer seconds and
 * wrapping to the first, and plays the animation at random intervals of 5 to 29 whole seconds.
 */
using UnityEngine;
public class ColorChanger : MonoBehaviour
{
    public Color[] Colors;
    public int timer;
    float tm;
    public UnityEngine.UI.Image image;
    public Animation animation;
    int cno;
    float tm2;
    void Update()
    {
        tm -= Time.deltaTime;
        if (tm < 0)
        {
            tm = timer;
            if (++cno >= Colors.Length)
                cno = 0;

            image.color = Colors[cno];
        }
        tm2 -= Time.deltaTime;
        if (tm2 < 0)
        {
            tm2 = UnityEngine.Random.Range(5, 30);
            animation.Play();
        }
    }
}

/*
 * Draws storage fill by moving an arrow along local x between min and max, with an optional
 * current/capacity label. calcProgress jumps straight to the ratio, while the coroutine steps
 * toward it every 0.01 seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class StorageProgressBar : MonoBehaviour
{
    [SerializeField]
    private Text count;
    [SerializeField]
    private Transform arrow;
    public float min;
    public float max;
    private float mProgress;
    private float progressWidth;

    void Awake ()
    {
        progressWidth = max - min;
	}

    public float progress
    {
        get { return mProgress;  }
        set
        {
            // Recomputes the width from min and max when the setter runs before Awake or when min
            // equals max.
            if (progressWidth == 0)
            {
                Awake();
            }
            mProgress = value > 1 ? 1 : value < 0 ? 0 : value;
            if(arrow != null)
            {
                // With min -100, max 100 and progress 0.25, x is 0.25 * 200 - 100 = -50.
                arrow.localPosition = new Vector3(mProgress * progressWidth + min, arrow.localPosition.y);
            }
        }
    }

    public void calcProgress(int current, int capacity)
    {
        progress = Mathf.Clamp((float)current / (float)capacity, 0f, 1f);
        if(count != null)
        {
            count.text = current + "/" + capacity;
        }
    }

    public IEnumerator CalcCorotuineProgress(int current, int capacity)
    {
        if (count != null)
        {
            count.text = current + "/" + capacity;
        }
        var value = Mathf.Clamp((float)current / (float)capacity, 0f, 1f);
        // Each step is a tenth of one unit's share, so capacity 20 gives 0.005 per step; the last
        // step may overshoot, and the setter clamps it to 0..1.
        var change = 1f / (10 * capacity);
        if (progress > value)
        {
            while (progress > value)
            {
                progress -= change;
                yield return new WaitForSeconds(0.01f);
            }
        }
        else
        {
            while (progress < value)
            {
                progress += change;
                yield return new WaitForSeconds(0.01f);
            }
        }
        yield return null;
    }
}

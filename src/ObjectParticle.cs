/*
 * Moves a sprite object like a simple particle each frame, with gravity and per-axis drag on its
 * velocity, spin, an optional bounce off FloorLevel and a fade. It is removed once its life runs
 * out or it comes to rest.
 */
using UnityEngine;

public class ObjectParticle : MonoBehaviour
{
    public float Life;
    public Vector3 Drag = Vector3.one;
    public Vector3 AngleSpeed, Speed, Gravity;
    public bool UseBounce;
    public Vector3 BounseKoef = new Vector3(0.9f, -0.5f, 0.9f);
    SpriteRenderer[] Spr;
    Transform Trans;
    float Time;
    public float FloorLevel;

    void Awake()
    {
        Spr = GetComponentsInChildren<SpriteRenderer>();
        Trans = transform;
        hideFlags = HideFlags.HideInHierarchy;
    }

    void Start()
    {
        var pos = Trans.position;
        // An object that starts below the floor gets the floor lowered to its height, so it does
        // not bounce at once.
        if(pos.y<FloorLevel)
        {
            FloorLevel = Trans.position.y;
        }
    }

    void Update()
    {
        Trans.localPosition += Speed * UnityEngine.Time.deltaTime;
        Trans.Rotate(AngleSpeed*UnityEngine.Time.deltaTime);
        bool stop=false;
        // Drag multiplies each axis once per frame, after gravity is added.
        Speed = Vector3.Scale(Speed+Gravity * UnityEngine.Time.deltaTime, Drag);
        if (UseBounce)
        {
            if (Trans.localPosition.y <= FloorLevel && Speed.y < 0)
            {
                stop = true;
                // Placed just below the floor; the default BounseKoef turns a speed of (0,-4,0)
                // into (0,2,0) and keeps 90% of x and z.
                Trans.localPosition = Trans.localPosition.SetY(FloorLevel - 0.005f);
                Speed = Vector3.Scale(Speed, BounseKoef);
            }
        }
        for (int i=Spr.Length-1; i>=0; --i)
        {
            // Alpha falls from 4 to 0 over Life: with Life 2 it is 1 at Time 1.5 and 0 at Time 2,
            // while Life 0 keeps it at 4.
            Spr[i].color = new Color(1, 1, 1, Life != 0 ? 4 - 4 * Time / Life : 4);
        }
        if(Life>0)
        {
            // Time advances after this check, so the object goes the frame after Time passes Life.
            if (Time > Life)
            {
                Destroy(gameObject);
            }

            Time += UnityEngine.Time.deltaTime;
        }
        else if(stop && Speed.sqrMagnitude<0.01f)
        {
            // With no life limit, only this component is removed once a bounce leaves the speed
            // below 0.1, leaving the object where it landed.
            Destroy(this);
        }
    }
}

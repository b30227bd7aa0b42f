/*
 * Emits a particle burst and, when given a goal, pulls the particles toward it each frame. Set
 * configures the system and starts EmissionRoutine, which emits one particle at a time, and
 * AttractionRoutine, which moves the particles and fires the callbacks. The two coroutines share
 * emissionRoutineDone and intentionAmount, which is the count of emitted particles not yet
 * reported as hits. Once every particle has died, the object calls Despawn.
 */
using System.Collections;
using UnityEngine;

public class AttractedParticles : SpawnableProp
{
    [SerializeField] AnimationCurve emissionDelayCurve;
    [SerializeField] AnimationCurve attractionPowerCurve;
    [SerializeField] AnimationCurve amountToParticleCount;

    public delegate void EventHandler();
    EventHandler onParticleHit;
    EventHandler onLastParticleHit;
    EventHandler onParticleSpawn;

    Transform target;
    Vector3 targetPosition;
    bool emissionRoutineDone;
    int intentionAmount;
    
    Vector3 position
    {
        get { return (target != null) ? target.position : targetPosition; }
    }

    public float StartSizeDefault { get; private set; }
    public ParticleSystem ParticleSystem { get; private set; }

    protected override void Awake()
    {
        base.Awake();

        ParticleSystem = GetComponent<ParticleSystem>();
        // Cached once, so sizeMult always scales the original size and not the size left by the
        // previous call.
        StartSizeDefault = ParticleSystem.startSize;
    }

    /// <summary>
    /// Setups parameters and launches particles shoot.
    /// </summary>
    /// <returns>A real particle amount</returns>
    public int Set(
        Transform target = null, 
        Vector3 targetPosition = default(Vector3),
        int amount = 10,
        EventHandler onParticleHit = null,
        EventHandler onLastParticleHit = null,
        EventHandler onParticleSpawn = null,
        float sizeMult = 1,
        float _particleMultiplier = 1,
        bool isExp = false)
    {
        this.target = target;
        this.targetPosition = targetPosition;
        this.onParticleHit = onParticleHit;
        this.onLastParticleHit = onLastParticleHit;
        this.onParticleSpawn = onParticleSpawn;
        ParticleSystem.startSize = StartSizeDefault * sizeMult;

        // Lifetime depends on the requested amount: below 2, a particle lives 2.5 s, or 0.8 s with
        // isExp; otherwise it lives 1 s.
        if(amount < 2)
            ParticleSystem.startLifetime = !isExp ? 2.5f : 0.8f;
        else
            ParticleSystem.startLifetime = 1f;

        if(targetPosition == default(Vector3))
            ParticleSystem.gravityModifier = 1f;

        ParticleSystem.Clear();
        int realAmount = amount;
        // Amounts up to 10 are emitted as given. Larger ones are capped at 2000 and mapped through
        // amountToParticleCount. For example, 1000 gives t = 0.5, and a curve value of 20 with a
        // multiplier of 1 yields 20 particles; the result is never below one.
        if(amount > 10)
        {
            if(amount > 2000)
                amount = 2000;
            float t = Mathf.InverseLerp(0, 2000, amount);
            realAmount = Mathf.Max(1, Mathf.CeilToInt(amountToParticleCount.Evaluate(t) * _particleMultiplier));
        }

        StartCoroutine(EmissionRoutine(realAmount));

        // Without a target or a position nothing steers the particles, and this class runs no hit
        // callbacks and no Despawn.
        if(target != null || targetPosition != default(Vector3))
            StartCoroutine(AttractionRoutine());

        return realAmount;
    }


    IEnumerator EmissionRoutine(int amount)
    {
        emissionRoutineDone = false;
        intentionAmount = 0;

        yield return new WaitForEndOfFrame();
        for(int i = 0; i < amount; i++)
        {
            ParticleSystem.Emit(1);
            if(onParticleSpawn != null)
                onParticleSpawn();
            intentionAmount ++;

            // Waits up to 0.05 s, shaped by the curve over emission progress; for example, a curve
            // value of 0.5 gives 0.025 s. Delays of 0.002 s or less are skipped, so those
            // particles come out in the same frame.
            float timeSeconds = Mathf.Lerp(0, 0.05f, emissionDelayCurve.Evaluate((float)i / amount));
            if(timeSeconds > 0.002f)
                yield return new WaitForSeconds(timeSeconds);
        }

        emissionRoutineDone = true;
    }

    IEnumerator AttractionRoutine()
    {
        Vector3 mousePos = Vector3.zero;
        // With no target but a position, particles head to that world position; otherwise they
        // head to the target's screen point, which is captured once here.
        bool fallToSky = (target == null) && (targetPosition != default(Vector3));
        if(!fallToSky)
            mousePos = DropContainer.GetScreenPoint(target);

        while(ParticleSystem.IsAlive() || !emissionRoutineDone)
        {
            if(target != null && !target.gameObject.activeInHierarchy)
                break;

            ParticleSystem.Particle[] currentParticles = new ParticleSystem.Particle[ParticleSystem.particleCount + 1];
            int amount = ParticleSystem.GetParticles(currentParticles);

            if(emissionRoutineDone)
            {
                bool anyAliveParticle = false;
                for(int i = 0; i < currentParticles.Length; i++)
                {
                    if(currentParticles[i].remainingLifetime > 0)
                    {
                        anyAliveParticle = true;
                        break;
                    }
                }

                if(!anyAliveParticle)
                    break;
            }

            Vector3 targetPosition;
            if(!fallToSky)
            {
                Ray arrowRay = GameCamera.CameraActive.ScreenPointToRay(mousePos);
                // The goal is a point 100 units along the camera ray through the captured screen
                // point, converted to this object's local space.
                targetPosition = transform.InverseTransformPoint(arrowRay.GetPoint(100f));
            }
            else
                targetPosition = transform.InverseTransformPoint(this.targetPosition);
                
            for(int i = 0; i < amount; i++)
            {
                // t grows with particle age: a fresh particle gives 0.1 and one halfway through
                // its life gives 0.6, so the curve can strengthen the pull over time.
                float t = 1.1f - (currentParticles[i].remainingLifetime / currentParticles[i].startLifetime);
                currentParticles[i].position = Vector3.Lerp(currentParticles[i].position, targetPosition, attractionPowerCurve.Evaluate(t));
            }

            if(onParticleHit != null)
            {
                // Particles that vanished since the last frame count as hits. For example, 5
                // counted, plus 2 emitted since, gives 7; with 6 alive now that is one hit, and
                // the count then becomes 6.
                int justDone = intentionAmount - amount;
                intentionAmount = amount;
                for(int i = 0; i < justDone; i++)
                    onParticleHit();
            }

            ParticleSystem.SetParticles(currentParticles, amount);
            yield return new WaitForEndOfFrame();
        }

        if(onParticleHit != null)
        {
            int justDone = intentionAmount - ParticleSystem.GetParticles(new ParticleSystem.Particle[ParticleSystem.particleCount + 1]) - 1;

            for(int i = 0; i < justDone; i++)
                onParticleHit();
        }

        if(onLastParticleHit != null)
            onLastParticleHit();

        while(ParticleSystem.IsAlive(true))
            yield return null;

        Despawn();
    }
}

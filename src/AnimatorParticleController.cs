/*
 * Lets animation events play or stop one particle system, which Reset picks from the children.
 */
using UnityEngine;

public class AnimatorParticleController : MonoBehaviour
{
    public ParticleSystem Target;


    public void Play()
    {
        Target.Play();
    }


    public void Stop()
    {
        Target.Stop();
    }
    
    
    private void Reset()
    {
        Target = GetComponentInChildren<ParticleSystem>();
    }
    
}

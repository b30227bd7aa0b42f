// Stand-in for UnityEngine.ParticleSystem (Unity engine): a particle system as plain state, simulated lazily on
// scaled time whenever it is read. Particles live in the system's local space (Unity's default): Emit puts them
// at the system's origin with zero velocity, they fall with gravityModifier and die after startLifetime.
// Play/Stop set the playing flag; a non-looping system stops playing after its duration, once its particles
// are gone. Emission over time (emissionRate) is kept as state only: particles come from Emit. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position;
            internal Vector3 velocity;
            public float remainingLifetime;
            public float startLifetime;
        }

        /// <summary>The main module: a view of the system's settings.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public float duration
            {
                get { return system.m_Duration; }
            }
        }

        [SerializeField] private float m_Duration = 5f;
        [SerializeField] private bool m_Loop = true;

        public float startSize = 1f;
        public float startLifetime = 5f;
        public float gravityModifier;
        public float emissionRate = 10f;
        public bool enableEmission = true;

        private readonly List<Particle> particles = new List<Particle>();
        private bool playing;
        private float playStart;
        private float simulatedTo;

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        /// <summary>Ages the particles up to Time.time: they move by their velocity, gravity pulls, dead ones go.</summary>
        void Simulate()
        {
            float now = Time.time;
            float dt = now - simulatedTo;
            simulatedTo = now;
            if (dt <= 0f) return;
            Vector3 gravity = new Vector3(0f, -9.81f, 0f) * gravityModifier;
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                var p = particles[i];
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0f)
                {
                    particles.RemoveAt(i);
                    continue;
                }
                p.velocity += gravity * dt;
                p.position += p.velocity * dt;
                particles[i] = p;
            }
            // A non-looping system plays for its duration and until its last particle has died.
            if (playing && !m_Loop && now - playStart >= m_Duration && particles.Count == 0)
                playing = false;
        }

        public bool isPlaying
        {
            get { Simulate(); return playing; }
        }

        public int particleCount
        {
            get { Simulate(); return particles.Count; }
        }

        public void Play()
        {
            Simulate();
            if (!playing)
            {
                playing = true;
                playStart = Time.time;
            }
        }

        public void Stop()
        {
            Simulate();
            playing = false;
        }

        public void Clear()
        {
            particles.Clear();
        }

        public void Emit(int count)
        {
            Simulate();
            for (int i = 0; i < count; i++)
                particles.Add(new Particle { remainingLifetime = startLifetime, startLifetime = startLifetime });
        }

        /// <summary>Playing, or some particle still alive (here or, with withChildren, in a child system).</summary>
        public bool IsAlive(bool withChildren = true)
        {
            Simulate();
            if (playing || particles.Count > 0) return true;
            if (withChildren)
                foreach (var child in GetComponentsInChildren<ParticleSystem>())
                    if (child != this && child.IsAlive(false)) return true;
            return false;
        }

        /// <summary>Copies the live particles into the array (as many as fit); returns how many were copied.</summary>
        public int GetParticles(Particle[] particles)
        {
            Simulate();
            int n = System.Math.Min(particles.Length, this.particles.Count);
            for (int i = 0; i < n; i++)
                particles[i] = this.particles[i];
            return n;
        }

        /// <summary>Replaces the live particles with the first size ones of the array.</summary>
        public void SetParticles(Particle[] particles, int size)
        {
            Simulate();
            this.particles.Clear();
            for (int i = 0; i < size && i < particles.Length; i++)
                if (particles[i].remainingLifetime > 0f)
                    this.particles.Add(particles[i]);
        }
    }
}

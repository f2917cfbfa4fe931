using UnityEngine;

namespace Assets.Scripts.HelperClasses
{
    public class ParticleDestroyOnComplete : MonoBehaviour
    {
        public ParticleSystem LinkedParticleSystem;

        public void Start()
        {
            if (LinkedParticleSystem == null)
            {
                LinkedParticleSystem = GetComponent<ParticleSystem>();
            }
        }

        public void Update()
        {
            // Destroy the particle if the attached particle system is no longer alive
            if (LinkedParticleSystem != null && !LinkedParticleSystem.IsAlive())
            {
                Destroy(gameObject);
            }
        }
    }
}

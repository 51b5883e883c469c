/*
 * Sets the emitter's shape radius to half the given value, treating the argument as a diameter.
 */
using UnityEngine;

namespace balmy
{
    public class Particle_Shapes : MonoBehaviour
    {
        public ParticleSystem emitter;

        public void Init(float _radius)
        {
            ParticleSystem.ShapeModule shape = emitter.shape;
            shape.radius = _radius * 0.5f;
        }
    }
}

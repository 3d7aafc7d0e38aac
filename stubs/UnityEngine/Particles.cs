// Stand-in for Unity's ParticleSystem (no particles are simulated).
namespace UnityEngine
{
    public sealed partial class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Pause() => isPlaying = false;
    }
}

using System;

namespace Framework
{
    /// <summary>
    /// Within a using block, UnityEngine.Random is seeded from a non-deterministic source (so ids
    /// differ between processes even with the same game seed); Dispose restores the game's state.
    /// </summary>
    public sealed class TemporaryRandomSeed : IDisposable
    {
        private readonly UnityEngine.Random.State _previousState;

        public TemporaryRandomSeed()
        {
            _previousState = UnityEngine.Random.state;
            UnityEngine.Random.InitState(Guid.NewGuid().GetHashCode());
        }

        public void Dispose()
        {
            UnityEngine.Random.state = _previousState;
        }
    }
}

// A stand-in for MonkeyLoader's Resonite game pack, written from what LatestLog calls.
namespace MonkeyLoader.Resonite.Features.FrooxEngine
{
    /// <summary>
    /// The game feature of the engine's initialization.
    /// </summary>
    public sealed class EngineInitialization
    {
    }
}

// A stand-in for MonkeyLoader, written from what LatestLog calls.
namespace MonkeyLoader.Patching
{
    /// <summary>
    /// Tells which game feature a monkey patches.
    /// </summary>
    public interface IFeaturePatch
    {
    }
}

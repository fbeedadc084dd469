// A stand-in for MonkeyLoader, written from what LatestLog calls.
namespace MonkeyLoader.Patching
{
    /// <summary>
    /// How a patch gets along with others of the same feature.
    /// </summary>
    public enum PatchCompatibility
    {
        /// <summary>
        /// The patch only hooks into the feature and changes nothing of it.
        /// </summary>
        HookOnly
    }
}

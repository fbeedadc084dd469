// A stand-in for MonkeyLoader, written from what LatestLog calls.
namespace MonkeyLoader.Patching
{
    /// <summary>
    /// Tells that a monkey patches the game feature <typeparamref name="TFeature"/>.
    /// </summary>
    /// <typeparam name="TFeature">The game feature that is patched.</typeparam>
    public sealed class FeaturePatch<TFeature> : IFeaturePatch
    {
        /// <summary>
        /// Creates a patch of <typeparamref name="TFeature"/>.
        /// </summary>
        /// <param name="compatibility">How the patch gets along with others of the same feature.</param>
        public FeaturePatch(PatchCompatibility compatibility)
        {
        }
    }
}

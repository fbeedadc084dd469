// A stand-in for MonkeyLoader's Resonite game pack, written from what LatestLog calls.
using MonkeyLoader.Configuration;
using MonkeyLoader.Logging;
using MonkeyLoader.Patching;
using System.Collections.Generic;

namespace MonkeyLoader.Resonite
{
    /// <summary>
    /// A Resonite monkey with a config section, whose hooks a host runs.
    /// </summary>
    /// <typeparam name="TMonkey">The type of the monkey.</typeparam>
    /// <typeparam name="TConfigSection">The type of the monkey's config section.</typeparam>
    public abstract class ConfiguredResoniteMonkey<TMonkey, TConfigSection>
        where TMonkey : ConfiguredResoniteMonkey<TMonkey, TConfigSection>
        where TConfigSection : ConfigSection, new()
    {
        /// <summary>
        /// Gets the monkey's config section, created once as the loader would.
        /// </summary>
        public static TConfigSection ConfigSection { get; } = new();

        /// <summary>
        /// Gets the monkey's logger.
        /// </summary>
        protected static Logger Logger { get; } = new();

        /// <summary>
        /// Runs the hook of the engine's initialization, as the host does.
        /// </summary>
        /// <returns>What <see cref="OnEngineInit"/> returns.</returns>
        public bool RunEngineInit()
        {
            return OnEngineInit();
        }

        /// <summary>
        /// Runs the hook of the engine being ready, as the host does.
        /// </summary>
        /// <returns>What <see cref="OnEngineReady"/> returns.</returns>
        public bool RunEngineReady()
        {
            return OnEngineReady();
        }

        /// <summary>
        /// Runs the hook of the monkey being shut down, as the host does.
        /// </summary>
        /// <param name="applicationExiting">Whether the whole application is closing.</param>
        /// <returns>What <see cref="OnShutdown"/> returns.</returns>
        public bool RunShutdown(bool applicationExiting)
        {
            return OnShutdown(applicationExiting);
        }

        /// <summary>
        /// Called when the engine initializes.
        /// </summary>
        /// <returns><c>true</c> if the hook succeeded.</returns>
        protected virtual bool OnEngineInit()
        {
            return true;
        }

        /// <summary>
        /// Called when the engine is ready.
        /// </summary>
        /// <returns><c>true</c> if the hook succeeded.</returns>
        protected virtual bool OnEngineReady()
        {
            return true;
        }

        /// <summary>
        /// Called when the monkey is shut down.
        /// </summary>
        /// <param name="applicationExiting">Whether the whole application is closing.</param>
        /// <returns><c>true</c> if the hook succeeded.</returns>
        protected virtual bool OnShutdown(bool applicationExiting)
        {
            return true;
        }

        /// <summary>
        /// Gets the game features that this monkey patches.
        /// </summary>
        /// <returns>The monkey's feature patches.</returns>
        protected abstract IEnumerable<IFeaturePatch> GetFeaturePatches();
    }
}

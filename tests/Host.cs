using System;
using System.IO;
using BepInEx.Bootstrap;
using HarmonyLib;
using Xunit;

// Harmony's patches and the game's statics are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ExpandedWeapons.Tests
{
    /// <summary>
    /// Loads the plug-in through the example's loader, once for all the tests that want it loaded
    /// without the framework, and keeps what it logs.
    /// </summary>
    internal static class Host
    {
        static readonly StringWriter log = new StringWriter();
        static bool loaded;

        static Host() => Console.SetOut(log);

        public static void Load()
        {
            if (!loaded) Scene.LoadPlugin(false);
            loaded = true;
        }

        public static void Unload()
        {
            new Harmony(Plugin.Guid).UnpatchAll(Plugin.Guid);
            Chainloader.PluginInfos.Clear();
            loaded = false;
        }

        /// <summary>What was logged since the last call.</summary>
        public static string Log()
        {
            var text = log.ToString();
            log.GetStringBuilder().Clear();
            return text;
        }
    }

    /// <summary>Each test starts offline, in a fight, with the plug-in loaded without the framework.</summary>
    public abstract class GameTest
    {
        protected GameTest()
        {
            Host.Load();
            MatchmakingHandler.IsNetworkMatch = false;
            GameManager.inFight = true;
            Host.Log();
        }
    }
}

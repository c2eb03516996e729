using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using assets.framework.commands;
using assets.framework.core.factories;
using Assets.game;
using Assets.preloader;
using UnityEngine;
using Timer = Assets.game.Timer;

namespace Game.Tests
{
    /// <summary>
    /// A fresh start for a test, as Unity gives each play a fresh scene and fresh statics, and the
    /// registrations that AppInitialization makes at start-up.
    /// </summary>
    internal static class GameSetup
    {
        public static string ProjectDir
        {
            get { return Path.GetDirectoryName(Application.dataPath); }
        }

        /// <summary>
        /// The scene, the factories and the timers of an earlier test are gone: a timer left over
        /// (the web service's queue, the connection check) would otherwise fire in a later test.
        /// </summary>
        public static void Reset()
        {
            EngineLoop.Reset();
            FactoryManager.ResetInstance();
            var timers = (IList)typeof(Timer).GetField("_timers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            foreach (var timer in timers.Cast<Timer>().ToList())
            {
                timer.Dispose();
            }
        }

        public static void RegisterFactories()
        {
            Invoke("Factories");
        }

        public static void RegisterCommands(CommandManager commandManager, Player player)
        {
            Invoke("Commands", commandManager, player);
        }

        private static void Invoke(string method, params object[] args)
        {
            var init = RuntimeHelpers.GetUninitializedObject(typeof(AppInitialization));
            typeof(AppInitialization).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(init, args);
        }
    }
}

using RoR2;
using System;
using System.IO;
using UnityEngine;
using Xunit;

// The plug-in starts once per process, as in the game, so the tests share one start and take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AsrielMage.Tests
{
    /// <summary>The one start every test shares, joined as the example joins it.</summary>
    internal static class Game
    {
        public static readonly GameObject MageBody = Host.BuildMageBody();
        public static readonly GameObject Model = MageBody.GetComponent<ModelLocator>().modelTransform.gameObject;
        public static readonly int SkinsBeforeCatalog;
        public static readonly string StartLog;

        static Game()
        {
            BodyCatalog.SetBodyPrefabs(new[] { MageBody });
            var skinsBeforeCatalog = 0;
            StartLog = Capture(() =>
            {
                Host.StartPlugin();
                skinsBeforeCatalog = Skins.Length;
                BodyCatalog.availability.MakeAvailable();
            });
            SkinsBeforeCatalog = skinsBeforeCatalog;
        }

        public static SkinDef[] Skins => Model.GetComponent<ModelSkinController>().skins;

        public static GameObject NewModel() => Host.BuildMageBody().GetComponent<ModelLocator>().modelTransform.gameObject;

        public static string Capture(Action action)
        {
            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }
    }
}

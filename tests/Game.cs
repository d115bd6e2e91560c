using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using TMPro;
using TooMuchHUD;
using UnboundLib;
using UnityEngine;
using Xunit;

// The plug-in's settings are statics that every start binds anew, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AmmoNumbers.Tests
{
    /// <summary>Starts the game as its host does, each time in a config folder of its own.</summary>
    internal static class Game
    {
        /// <summary>Loads the plug-ins, runs the first frame, and returns what they logged.</summary>
        public static string Start(bool tooMuchHud, string configPath = null)
        {
            Paths.ConfigPath = configPath ?? Directory.CreateTempSubdirectory().FullName;
            // A new game starts without the patches and flags that an earlier start left.
            new Harmony(AmmoNumbersPlugin.Guid).UnpatchAll(AmmoNumbersPlugin.Guid);
            AmmoNumbersPlugin.HasTooMuchHud = false;
            typeof(AmmoNumbersPlugin).GetField("menuInTooMuchHud", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                Chainloader.Load(tooMuchHud ? new[] { typeof(AmmoNumbersPlugin), typeof(StatusHUDMod) } : new[] { typeof(AmmoNumbersPlugin) });
                FrameLoop.Step(1f / 60f);
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }

        /// <summary>A gun with a full magazine of the given size, started by the frame loop.</summary>
        public static GunAmmo Gun(int rounds)
        {
            GunAmmo gun = new GameObject("Gun").AddComponent<GunAmmo>();
            gun.maxAmmo = rounds;
            FrameLoop.Step(1f / 60f);
            return gun;
        }

        public static TextMeshProUGUI Number(GunAmmo gun)
        {
            return gun.GetComponentInChildren<TextMeshProUGUI>(true);
        }

        /// <summary>Opens a registered menu and finds a widget's object by the start of its label.</summary>
        public static Func<string, GameObject> OpenMenu(string name)
        {
            GameObject menu = Unbound.OpenMenu(name);
            return label => Widgets(menu).FirstOrDefault(w => w.GetComponent<TextMeshProUGUI>().text.StartsWith(label));
        }

        /// <summary>A menu's widgets in the order they were made.</summary>
        public static IEnumerable<GameObject> Widgets(GameObject menu)
        {
            return Enumerable.Range(0, menu.transform.childCount).Select(i => menu.transform.GetChild(i).gameObject);
        }

        public static string Hex(Color color)
        {
            return "#" + ColorUtility.ToHtmlStringRGB(color);
        }
    }
}

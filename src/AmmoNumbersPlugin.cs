using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnboundLib;
using UnboundLib.Utils.UI;
using UnityEngine;
using UnityEngine.UI;
namespace AmmoNumbers
{
    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency("com.willis.rounds.unbound", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(TooMuchHudGuid, BepInDependency.DependencyFlags.SoftDependency)]
    [BepInProcess("Rounds.exe")]
    public class AmmoNumbersPlugin : BaseUnityPlugin
    {
        public const string Guid = "com.bravilin.rounds.ammonumbers";
        public const string Name = "AmmoNumbers";
        public const string Version = "1.3.0";
        /// <summary>
        /// The soft dependency above, and the key looked up in the chainloader's plugin list.
        /// </summary>
        internal const string TooMuchHudGuid = "com.Xomik.TooMuchHUD";

        internal static ConfigEntry<bool> HideBlocks;
        internal static ConfigEntry<bool> ShowMax;
        internal static ConfigEntry<float> TextScale;
        internal static ConfigEntry<float> OffsetY;
        internal static ConfigEntry<float> OffsetX;
        internal static ConfigEntry<Color> EmptyColor;
        internal static ConfigEntry<bool> HideWhenEmpty;
        internal static ConfigEntry<bool> Animate;
        internal static ConfigEntry<float> CountDownStep;
        internal static ConfigEntry<string> AmmoColor;
        internal static ConfigEntry<string> DamageColor;
        internal static ConfigEntry<string> HealColor;
        internal static ConfigEntry<string> HealthColor;
        /// <summary>
        /// Holds 0 until the starter pass has run, then 1; only compared against 1.
        /// </summary>
        private static ConfigEntry<int> StarterSettingsApplied;

        /// <summary>Goes up on every setting change.</summary>
        internal static int SettingsVersion;

        /// <summary>
        /// Parsed from the colour strings by RefreshColors; null means Default, so the game's or
        /// TooMuchHUD's own colour stays.
        /// </summary>
        internal static Color? AmmoOverride;
        internal static Color? DamageOverride;
        internal static Color? HealOverride;
        internal static Color? HealthOverride;

        /// <summary>
        /// True only when at least one TooMuchHUD colour hook took; it decides whether the three
        /// extra colour buttons appear.
        /// </summary>
        internal static bool HasTooMuchHud;
        /// <summary>
        /// Set in Awake and read in Start, so this mod's own menu is skipped only when the
        /// TooMuchHUD menu patch succeeded.
        /// </summary>
        private static bool menuInTooMuchHud;

        private void Awake()
        {
            // Sizes are in ammo-block heights, so 1 is about twice the height of one block.
            HideBlocks = Config.Bind("Display", "HideBlocks", true, "Hide the vanilla ammo blocks.");
            ShowMax = Config.Bind("Display", "ShowMax", false, "Show max ammo, e.g. 12 / 30 instead of 12.");
            CountDownStep = Config.Bind("Display", "CountDownStep", 0.06f, "Seconds per tick when the number counts down (lower = faster).");
            TextScale = Config.Bind("Display", "TextScale", 1.7f, "Size of the number. 1 = about twice the height of one vanilla ammo block.");
            OffsetY = Config.Bind("Display", "NumberUpDown", 0.6f, "Move the number up (+) or down (-) from where the ammo blocks sat, in ammo-block heights.");
            OffsetX = Config.Bind("Display", "NumberLeftRight", 0f, "Move the number left (-) or right (+), in ammo-block widths.");
            HideWhenEmpty = Config.Bind("Display", "HideWhenEmpty", true, "Never show 0: the number disappears after your last bullet, leaving only the reload ring.");
            EmptyColor = Config.Bind("Display", "EmptyColor", new Color(1f, 0.35f, 0.35f), "Color of the 0 while reloading (only used when HideWhenEmpty is off).");
            Animate = Config.Bind("Display", "Animate", true, "Count-down animation and punch on each tick.");

            AmmoColor = Config.Bind("Colors", "AmmoNumber", "Default", "Colour of the ammo number. Default = the game's own ammo yellow. Use Default, or a hex colour such as #FF3B30.");
            DamageColor = Config.Bind("Colors", "DamageNumbers", "#FF3B30", "Colour of TooMuchHUD's floating damage numbers. Default = TooMuchHUD's own colours. Use Default, or a hex colour such as #FF3B30.");
            HealColor = Config.Bind("Colors", "HealingNumbers", "Default", "Colour of TooMuchHUD's floating healing numbers. Default = TooMuchHUD's own colours. Use Default, or a hex colour such as #FF3B30.");
            HealthColor = Config.Bind("Colors", "HealthNumbers", "Default", "Colour of TooMuchHUD's health numbers above players. Default = red to green by health. Use Default, or a hex colour such as #FF3B30.");
            StarterSettingsApplied = Config.Bind("Internal", "StarterSettingsApplied", 0, "AmmoNumbers sets this after applying its starter settings once. Leave it alone.");

            // Fires for every entry in this config file, including the internal starter flag, so
            // each change recomputes all four overrides.
            Config.SettingChanged += (_, e) =>
            {
                SettingsVersion++;
                RefreshColors();
                if (e.ChangedSetting == HealthColor)
                {
                    // Only the health numbers need a forced redraw; damage and healing numbers
                    // take the colour as each one is set up.
                    TooMuchHudHooks.RefreshHealthTexts();
                }
            };
            // Runs after the handler is attached, so its changes also bump SettingsVersion;
            // RefreshColors below still covers the case where nothing moved.
            ApplyStarterSettings();
            RefreshColors();

            var harmony = new Harmony(Guid);
            // Picks up GunAmmoStartPatch from this assembly; the TooMuchHUD hooks are patched by
            // hand below under the same Harmony id.
            harmony.PatchAll();

            // TooMuchHUD is only a soft dependency, so its hooks are applied only when its plugin
            // is loaded.
            if (Chainloader.PluginInfos.ContainsKey(TooMuchHudGuid))
            {
                menuInTooMuchHud = TooMuchHudHooks.Apply(harmony, Logger);
            }
            Logger.LogInfo($"{Name} {Version} loaded.");
            Logger.LogWarning(
                "AmmoNumbers is now part of Immobile-Customizations (moved reload ring, colors other players see, face editor). " +
                "Install that instead; it switches this mod off and keeps your settings.");
        }

        private void Start()
        {
            // TooMuchHUD's own settings menu carries these when it is there.
            if (!menuInTooMuchHud)
            {
                // Not nested, so the menu gets its own large title.
                Unbound.RegisterMenu(Name, () => { }, menu => BuildMenu(menu, false), null, true);
            }
        }

        /// <summary>TooMuchHUD settings set once on the first run: section, key, value.</summary>
        private static readonly (string Section, string Key, object Value)[] TooMuchHudStarter =
        {
            ("General", "Show Damage Numbers", true),
            ("General", "Show Health Numbers", true),
            ("General", "Show Player Name", false),
            ("General", "Show Health Bar", true),
            ("Visuals", "Health Text Size", 9.5f),
            ("Visuals", "Health Text Y-Offset", 80f),
            ("Visuals", "Health Bar Y-Offset", 50f),
            ("Visuals", "Player Name Y-Offset", -40f),
        };

        /// <summary>
        /// On the first run, moves settings to the starter values instead of the defaults. After
        /// that it never looks again, so anything you change in the menu sticks. A setting is only
        /// moved when it is still sitting on an old default: then it is switched to the starter
        /// value, and left alone as soon as you have changed it yourself.
        ///
        /// StarterSettingsApplied lives in the config file ("Internal" section): leave it
        /// alone, or the starter settings will run again.
        /// </summary>
        private void ApplyStarterSettings()
        {
            // Any value of 1 or more counts as done, so the pass runs at most once per config
            // file.
            if (StarterSettingsApplied.Value >= 1)
            {
                return;
            }
            // Each moves only from the earlier default. For example, TextScale 1 becomes 1.7,
            // NumberUpDown 0 becomes 0.6, and DamageNumbers Default becomes #FF3B30.
            MoveFromOldDefault(TextScale, 1f);
            MoveFromOldDefault(OffsetY, 0f);
            MoveFromOldDefault(DamageColor, "Default");

            int set = 0;
            // When TooMuchHUD is not loaded now, the flag is still set below, so its settings are
            // never touched on a later run.
            if (Chainloader.PluginInfos.TryGetValue(TooMuchHudGuid, out PluginInfo hud) && hud.Instance != null)
            {
                ConfigFile cfg = hud.Instance.Config;
                // Each line moves only while the setting still sits on TooMuchHUD's own default,
                // so once you have changed one yourself it stays out of this list.
                foreach ((string section, string key, object value) in TooMuchHudStarter)
                {
                    // A failing entry is logged and skipped so the rest still run.
                    try
                    {
                        ConfigDefinition def = new ConfigDefinition(section, key);
                        if (!cfg.ContainsKey(def))
                        {
                            continue;
                        }
                        ConfigEntryBase entry = cfg[def];
                        // Compared by exact type, so a float starter value never lands on an int
                        // or double entry.
                        if (entry.SettingType != value.GetType())
                        {
                            continue;    // their type changed: leave it be
                        }
                        if (!Equals(entry.BoxedValue, entry.DefaultValue))
                        {
                            continue;    // changed by you already
                        }
                        // Already at the starter value: not counted in set.
                        if (Equals(entry.BoxedValue, value))
                        {
                            continue;
                        }
                        entry.BoxedValue = value;
                        set++;
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarning($"Could not set TooMuchHUD '{key}': {e.Message}");
                    }
                }
            }
            // Set even when TooMuchHUD was missing or some entries failed, so nothing is retried
            // later.
            StarterSettingsApplied.Value = 1;
            Logger.LogInfo($"Starter settings applied ({set} TooMuchHUD settings set).");
        }

        /// <summary>Moves a setting from the old shipped default to the new one, once, leaving anything else alone.</summary>
        private static void MoveFromOldDefault<T>(ConfigEntry<T> entry, T oldDefault)
        {
            // The float compare is exact, so a value of 1.0001 counts as changed and is left
            // alone.
            if (EqualityComparer<T>.Default.Equals(entry.Value, oldDefault))
            {
                // DefaultValue is the current default given to Bind in Awake.
                entry.Value = (T)entry.DefaultValue;
            }
        }

        private static void RefreshColors()
        {
            AmmoOverride = Parse(AmmoColor.Value);
            DamageOverride = Parse(DamageColor.Value);
            HealOverride = Parse(HealColor.Value);
            HealthOverride = Parse(HealthColor.Value);
        }

        /// <summary>Default (no override), then the preset colours: name to show, hex.</summary>
        private static readonly (string Name, string Hex)[] Presets =
        {
            ("Default", null),
            ("Red", "#FF3B30"),
            ("Orange", "#FF9500"),
            ("Yellow", "#FFCC00"),
            ("Green", "#34C759"),
            ("Cyan", "#32D7FF"),
            ("Blue", "#3B82F6"),
            ("Purple", "#AF52DE"),
            ("Pink", "#FF5FA2"),
            ("White", "#FFFFFF"),
        };

        /// <summary>
        /// Reads a colour setting: nothing for "Default" or a value that is not a colour
        /// (so bad text falls back to the default, the same as Default).
        /// </summary>
        private static Color? Parse(string value)
        {
            // Null, empty or whitespace counts as Default.
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }
            value = value.Trim();
            if (value.Equals("Default", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            // A preset name becomes its hex, so it takes the same paths from here.
            foreach ((string name, string hex) in Presets)
            {
                // The null check skips the Default row. Names match regardless of case, so "red"
                // becomes #FF3B30.
                if (hex != null && name.Equals(value, StringComparison.OrdinalIgnoreCase))
                {
                    value = hex;
                    break;
                }
            }
            // Lets a bare hex such as FF3B30 parse too.
            if (!value.StartsWith("#"))
            {
                value = "#" + value;
            }
            if (!ColorUtility.TryParseHtmlString(value, out Color color))
            {
                return null;
            }
            // Any alpha from an eight-digit hex such as #12AB3480 is dropped.
            color.a = 1f;    // always fully opaque
            return color;
        }

        /// <summary>Where a setting stands: its preset (-1 when it is some colour typed by hand).</summary>
        private static int PresetIndex(string value)
        {
            // Going through Parse lets "red", "#ff3b30" and "FF3B30" all land on the same preset.
            Color? color = Parse(value);
            if (color == null)
            {
                return 0;            // Default
            }
            for (int i = 1; i < Presets.Length; i++)
            {
                Color? preset = Parse(Presets[i].Hex);
                // Vector4 equality in Unity is approximate, so small rounding from parsing still
                // matches.
                if (preset != null && (Vector4)preset.Value == (Vector4)color.Value)
                {
                    return i;
                }
            }
            return -1;               // set to some hex typed in the file: clicking goes back to Default
        }

        /// <summary>The button's label: its colour, with the name shown in that colour.</summary>
        private static string ColorLabel(string label, string value)
        {
            int at = PresetIndex(value);
            if (at == 0)
            {
                return label.ToUpperInvariant() + ": DEFAULT";
            }
            // Parse cannot return null here because at is not 0. A typed colour shows as its RGB
            // hex, e.g. 12ab34 shows as #12AB34.
            string hex = at > 0 ? Presets[at].Hex : "#" + ColorUtility.ToHtmlStringRGB(Parse(value).Value);
            string name = at > 0 ? Presets[at].Name.ToUpperInvariant() : hex;
            // TextMeshPro rich text, which only renders because AddColor turns richText on for the
            // label.
            return label.ToUpperInvariant() + ": <color=" + hex + ">" + name + "</color>";
        }

        /// <summary>
        /// The ammo settings, shared with TooMuchHUD's menu: that is one menu for everything
        /// when it is there, and a menu of its own here when it is not.
        /// </summary>
        internal static void BuildMenu(GameObject menu, bool nested)
        {
            // Inside TooMuchHUD's settings, a spacer and a section heading replace the large
            // title.
            if (nested)
            {
                MenuHandler.CreateText(" ", menu, out _, 30);
                MenuHandler.CreateText("Ammo Number", menu, out _, 45);
            }
            else
            {
                MenuHandler.CreateText(Name, menu, out _, 60);
            }
            MenuHandler.CreateText(" ", menu, out _, 20);
            AddSlider("Ammo Text Size", menu, 0.2f, 3f, TextScale);
            AddSlider("Ammo Up / Down", menu, -4f, 4f, OffsetY);
            AddSlider("Ammo Left / Right", menu, -8f, 8f, OffsetX);
            AddSlider("Ammo Seconds Per Tick", menu, 0.01f, 0.25f, CountDownStep);
            AddToggle("Hide Ammo Blocks", menu, HideBlocks);
            AddToggle("Show Max Ammo (12 / 30)", menu, ShowMax);
            AddToggle("Hide Ammo Number When Empty", menu, HideWhenEmpty);
            AddToggle("Animate Ammo Number", menu, Animate);
            MenuHandler.CreateText(" ", menu, out _, 30);
            MenuHandler.CreateText("Text Colors", menu, out _, 45);
            MenuHandler.CreateText("click a line to change its color", menu, out _, 20);
            AddColor("Ammo Number", menu, AmmoColor);
            // These only do anything when TooMuchHUD is hooked, so they are hidden otherwise.
            if (HasTooMuchHud)
            {
                AddColor("Damage Numbers", menu, DamageColor);
                AddColor("Healing Numbers", menu, HealColor);
                AddColor("Health Numbers", menu, HealthColor);
            }
            MenuHandler.CreateText(" ", menu, out _, 20);
            MenuHandler.CreateButton("Reset Ammo Number Settings", menu, () =>
            {
                // The colour settings are not in this list, so a reset keeps them.
                foreach (ConfigEntryBase entry in new ConfigEntryBase[] { TextScale, OffsetY, OffsetX,
                                                                          CountDownStep, HideBlocks, ShowMax, HideWhenEmpty, Animate })
                {
                    entry.BoxedValue = entry.DefaultValue;
                }
                // Setting BoxedValue does not move the widgets, so each slider and toggle is
                // pushed to the reset value by hand.
                foreach (KeyValuePair<ConfigEntry<float>, Slider> pair in sliders)
                {
                    // Unity's null check also skips widgets destroyed since the menu was built.
                    if (pair.Value != null)
                    {
                        pair.Value.value = pair.Key.Value;
                    }
                }
                foreach (KeyValuePair<ConfigEntry<bool>, Toggle> pair in toggles)
                {
                    if (pair.Value != null)
                    {
                        pair.Value.isOn = pair.Key.Value;
                    }
                }
            });
        }

        /// <summary>
        /// Keyed by entry, so when a menu is built again only its newest widgets are kept here for
        /// the reset button.
        /// </summary>
        private static readonly Dictionary<ConfigEntry<float>, Slider> sliders = new Dictionary<ConfigEntry<float>, Slider>();
        private static readonly Dictionary<ConfigEntry<bool>, Toggle> toggles = new Dictionary<ConfigEntry<bool>, Toggle>();

        private static void AddSlider(string label, GameObject menu, float min, float max, ConfigEntry<float> entry)
        {
            MenuHandler.CreateSlider(label, menu, 30, min, max, entry.Value, v => entry.Value = v, out Slider slider);
            sliders[entry] = slider;
        }

        private static void AddToggle(string label, GameObject menu, ConfigEntry<bool> entry)
        {
            // CreateToggle returns a container; the Toggle is found among its children, inactive
            // ones included.
            Toggle toggle = MenuHandler.CreateToggle(entry.Value, label, menu, v => entry.Value = v).GetComponentInChildren<Toggle>(true);
            if (toggle != null)
            {
                toggles[entry] = toggle;
            }
        }

        /// <summary>
        /// A colour shows up as its own colour and steps through the presets on a click.
        /// Plain buttons, so no colour picker is needed for it.
        /// </summary>
        private static void AddColor(string label, GameObject menu, ConfigEntry<string> entry)
        {
            // Declared before the button so the click handler can reach the label, which is only
            // found once the button exists.
            TextMeshProUGUI text = null;
            GameObject button = MenuHandler.CreateButton(ColorLabel(label, entry.Value), menu, () =>
            {
                int at = PresetIndex(entry.Value);
                // Steps Default, Red and so on up to White, then back to Default; a hand-typed
                // colour (-1) goes to Default.
                int next = at < 0 ? 0 : (at + 1) % Presets.Length;
                // Presets are stored as hex, not by name.
                entry.Value = next == 0 ? "Default" : Presets[next].Hex;
                if (text != null)
                {
                    text.text = ColorLabel(label, entry.Value);
                }
            }, 30, false);
            text = button.GetComponentInChildren<TextMeshProUGUI>(true);
            if (text != null)
            {
                text.richText = true;
                text.text = ColorLabel(label, entry.Value);
            }
        }
    }
}

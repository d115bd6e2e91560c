/*
 * xUnit tests that start the game through Game.Start, with or without TooMuchHUD and with an
 * optional config folder. They then drive guns, frames and menus and check the settings, the texts
 * and colours the plug-ins produce, and the .cfg files written under Paths.ConfigPath. The tests
 * set the static settings on AmmoNumbersPlugin directly, and an existing number or health text is
 * expected to pick up a change on the next FrameLoop.Step. Colours are compared as "#RRGGBB"
 * strings through Game.Hex, and menu widgets are looked up by their upper-case labels.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using TMPro;
using TooMuchHUD;
using UnboundLib;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace AmmoNumbers.Tests
{
    public class PluginTests
    {
        /// <summary>
        /// Reads the whole config file that a plug-in wrote, named after its GUID in the current
        /// config folder, so a test can look for "Key = value" lines as ConfigFile.Save writes
        /// them.
        /// </summary>
        private static string ConfigText(string guid)
        {
            return File.ReadAllText(Path.Combine(Paths.ConfigPath, guid + ".cfg"));
        }

        [Fact]
        public void LoadingBindsSettingsPatchesGunsAndRegistersTheMenu()
        {
            // The load message is searched for in the text Game.Start returns. TextScale = 1.7 in
            // the file shows that the defaults were bound and saved at load.
            Assert.Contains("AmmoNumbers 1.3.0 loaded.", Game.Start(false));
            Assert.Contains("TextScale = 1.7", ConfigText(AmmoNumbersPlugin.Guid));
            Assert.NotNull(Game.Gun(3).GetComponent<AmmoNumberDisplay>());
            Assert.NotNull(Unbound.OpenMenu("AmmoNumbers"));
        }

        [Fact]
        public void StarterPassMovesOldDefaultsOnce()
        {
            // A fresh temporary folder holds an old-style config with TextScale 1 and
            // DamageNumbers set to Default. The first start must move these to 1.7 and red, keep
            // OffsetY at 0.5, and save StarterSettingsApplied = 1.
            string config = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(config, AmmoNumbersPlugin.Guid + ".cfg"),
                              "[Display]\nTextScale = 1\nNumberUpDown = 0.5\n[Colors]\nDamageNumbers = Default\n");
            Game.Start(false, config);
            Assert.Equal((1.7f, 0.5f, "#FF3B30"), (AmmoNumbersPlugin.TextScale.Value, AmmoNumbersPlugin.OffsetY.Value, AmmoNumbersPlugin.DamageColor.Value));
            Assert.Contains("StarterSettingsApplied = 1", ConfigText(AmmoNumbersPlugin.Guid));
            // The user sets TextScale back to 1 after the pass has run. The second start over the
            // same folder must keep that 1, so the pass runs only once.
            AmmoNumbersPlugin.TextScale.Value = 1f;
            Game.Start(false, config);
            Assert.Equal(1f, AmmoNumbersPlugin.TextScale.Value);
        }

        [Fact]
        public void NumberCountsDownToTheAmmoLeft()
        {
            Game.Start(false);
            GunAmmo gun = Game.Gun(3);
            TextMeshProUGUI number = Game.Number(gun);
            // Two shots leave one round. After one frame the number still reads 3, after 0.1 s it
            // reads 2 and is scaled above 1, and one second later it has settled on 1 at scale 1.
            gun.Shoot();
            gun.Shoot();
            FrameLoop.Step(1f / 60f);
            Assert.Equal("3", number.text);
            FrameLoop.Run(0.1f);
            Assert.Equal("2", number.text);
            Assert.True(number.transform.localScale.x > 1f);
            FrameLoop.Run(1f);
            Assert.Equal(("1", 1f), (number.text, number.transform.localScale.x));
        }

        [Fact]
        public void NumberFollowsSettingsChangedOnAnExistingGun()
        {
            Game.Start(false);
            GunAmmo gun = Game.Gun(3);
            TextMeshProUGUI number = Game.Number(gun);
            // With the defaults, the number is the bare count in #FFCC33 and the ammo blocks are
            // hidden.
            Assert.Equal(("3", "#FFCC33", false), (number.text, Game.Hex(number.color), gun.ammoBlocks.gameObject.activeSelf));

            // All five changes are expected on the existing number after a single frame: "3 / 3",
            // blue, blocks shown, font size 0.7 at TextScale 1, and y at -0.8 for OffsetY 2.
            AmmoNumbersPlugin.ShowMax.Value = true;
            AmmoNumbersPlugin.AmmoColor.Value = "blue";
            AmmoNumbersPlugin.HideBlocks.Value = false;
            AmmoNumbersPlugin.TextScale.Value = 1f;
            AmmoNumbersPlugin.OffsetY.Value = 2f;
            FrameLoop.Step(1f / 60f);
            Assert.Equal(("3 / 3", "#3B82F6", true), (number.text, Game.Hex(number.color), gun.ammoBlocks.gameObject.activeSelf));
            Assert.Equal(0.7f, number.fontSize, 0.001f);
            Assert.Equal(-0.8f, number.transform.localPosition.y, 0.001f);

            // With Animate off the empty magazine shows at once.
            AmmoNumbersPlugin.Animate.Value = false;
            // Three shots empty the magazine. While HideWhenEmpty is on the number object is
            // inactive; once it is off, the number shows "0 / 3" in #FF5959.
            gun.Shoot();
            gun.Shoot();
            gun.Shoot();
            FrameLoop.Step(1f / 60f);
            Assert.False(number.gameObject.activeSelf);
            AmmoNumbersPlugin.HideWhenEmpty.Value = false;
            FrameLoop.Step(1f / 60f);
            Assert.Equal(("0 / 3", "#FF5959", true), (number.text, Game.Hex(number.color), number.gameObject.activeSelf));
        }

        [Fact]
        public void MenuChangesSettingsAndResetKeepsTheColour()
        {
            Game.Start(false);
            // Labels are given in upper case, as MenuHandler writes them unless told otherwise.
            Func<string, GameObject> widget = Game.OpenMenu("AmmoNumbers");
            Slider size = widget("AMMO TEXT SIZE").GetComponent<Slider>();
            Toggle showMax = widget("SHOW MAX AMMO").GetComponent<Toggle>();
            GameObject colour = widget("AMMO NUMBER:");
            // The slider and the toggle write straight through to the settings and the file. One
            // click on the colour button moves Default to red, and the label shows the name inside
            // a rich-text color tag. Without TooMuchHUD loaded, no DAMAGE NUMBERS widget exists.
            size.value = 2.5f;
            showMax.isOn = true;
            colour.GetComponent<Button>().onClick.Invoke();
            Assert.Equal((2.5f, true, "#FF3B30"), (AmmoNumbersPlugin.TextScale.Value, AmmoNumbersPlugin.ShowMax.Value, AmmoNumbersPlugin.AmmoColor.Value));
            Assert.Equal("AMMO NUMBER: <color=#FF3B30>RED</color>", colour.GetComponent<TextMeshProUGUI>().text);
            Assert.Contains("TextScale = 2.5", ConfigText(AmmoNumbersPlugin.Guid));
            Assert.Null(widget("DAMAGE NUMBERS"));

            // Reset must restore size and Show Max both in the settings and in the open widgets,
            // while the ammo colour chosen by click stays red.
            widget("RESET").GetComponent<Button>().onClick.Invoke();
            Assert.Equal((1.7f, 1.7f, false, false, "#FF3B30"),
                         (AmmoNumbersPlugin.TextScale.Value, size.value, AmmoNumbersPlugin.ShowMax.Value, showMax.isOn, AmmoNumbersPlugin.AmmoColor.Value));
        }

        [Fact]
        public void ColourSettingsReadAsPresetsHexOrDefault()
        {
            Game.Start(false);
            // Each pair is a text typed into the setting and the override it must yield. Default,
            // blank and unreadable text give no override, and names are read regardless of case.
            // Hex works with or without #, and an alpha given in the text is dropped, so any
            // override stays opaque.
            foreach ((string text, string colour) in new[] { ("Default", null), (" ", null), ("rEd", "#FF3B30"), ("#12AB3480", "#12AB34"), ("not a colour", null), ("12ab34", "#12AB34") })
            {
                AmmoNumbersPlugin.AmmoColor.Value = text;
                Assert.Equal(colour, AmmoNumbersPlugin.AmmoOverride is Color c ? Game.Hex(c) : null);
                Assert.True(AmmoNumbersPlugin.AmmoOverride?.a is null or 1f);
            }
            // A colour typed by hand shows as its hex, and a click goes back to Default.
            GameObject button = Game.OpenMenu("AmmoNumbers")("AMMO NUMBER:");
            Assert.Equal("AMMO NUMBER: <color=#12AB34>#12AB34</color>", button.GetComponent<TextMeshProUGUI>().text);
            button.GetComponent<Button>().onClick.Invoke();
            Assert.Equal("Default", AmmoNumbersPlugin.AmmoColor.Value);
        }

        [Fact]
        public void TooMuchHudNumbersTakeTheColoursAndShareTheMenu()
        {
            // With TooMuchHUD loaded, a damage pop takes the red damage colour, while a heal pop
            // keeps HUDText.HealColor.
            Game.Start(true);
            Assert.Equal("#FF3B30", Game.Hex(HUDText.Pop(10, false).GetComponent<TextMeshProUGUI>().color));
            Assert.Equal(Game.Hex(HUDText.HealColor), Game.Hex(HUDText.Pop(10, true).GetComponent<TextMeshProUGUI>().color));

            // A health text made after start is coloured on the next frame: green by default, blue
            // once HealthColor is Blue, and green again for Default.
            TextMeshProUGUI health = new GameObject("Health").AddComponent<HealthBarText>().GetComponent<TextMeshProUGUI>();
            FrameLoop.Step(1f / 60f);
            Assert.Equal("#00FF00", Game.Hex(health.color));
            AmmoNumbersPlugin.HealthColor.Value = "Blue";
            FrameLoop.Step(1f / 60f);
            Assert.Equal("#3B82F6", Game.Hex(health.color));
            AmmoNumbersPlugin.HealthColor.Value = "Default";
            FrameLoop.Step(1f / 60f);
            Assert.Equal("#00FF00", Game.Hex(health.color));

            // TooMuchHUD's own settings, then AmmoNumbers' once, with the three extra colours.
            string[] labels = Game.Widgets(Unbound.OpenMenu("TooMuchHUD")).Select(w => w.GetComponent<TextMeshProUGUI>().text).ToArray();
            Assert.Equal((1, 10, 1), (labels.Count(l => l == "SHOW HEALTH NUMBERS"), Array.IndexOf(labels, "AMMO NUMBER"), labels.Count(l => l.StartsWith("HEALTH NUMBERS:"))));
        }

        [Fact]
        public void StarterPassMovesTooMuchHudDefaultsOnce()
        {
            // TooMuchHUD's config starts with only a user's Health Text Size of 8. The first start
            // reports four settings set, adds Show Health Numbers = True and keeps the 8.
            string config = Directory.CreateTempSubdirectory().FullName;
            string hud = Path.Combine(config, "com.Xomik.TooMuchHUD.cfg");
            File.WriteAllText(hud, "[Visuals]\nHealth Text Size = 8\n");
            Assert.Contains("(4 TooMuchHUD settings set)", Game.Start(true, config));
            Assert.Contains("Show Health Numbers = True", File.ReadAllText(hud));
            Assert.Contains("Health Text Size = 8", File.ReadAllText(hud));

            // The user turns health numbers off by editing the file. The second start must report
            // nothing and leave False in place, so the pass does not run again.
            File.WriteAllText(hud, File.ReadAllText(hud).Replace("Show Health Numbers = True", "Show Health Numbers = False"));
            Assert.DoesNotContain("Starter settings applied", Game.Start(true, config));
            Assert.Contains("Show Health Numbers = False", File.ReadAllText(hud));
        }
    }
}

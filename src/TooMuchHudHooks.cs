using System;
using System.Reflection;
using BepInEx.Logging;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace AmmoNumbers
{
    /// <summary>
    /// TooMuchHUD numbers: its floating damage / healing numbers (the colour is set as each pops
    /// up) and the health numbers above players (refreshed whenever the health numbers setting
    /// changes, since they only redraw when the health itself does).
    /// </summary>
    internal static class TooMuchHudHooks
    {
        /// <summary>Its health number component, for finding and redrawing them.</summary>
        private static Type healthType;

        /// <summary>That component's field holding the last drawn health.</summary>
        private static FieldInfo lastHealthField;

        /// <summary>
        /// Hooks the three; true when TooMuchHUD's settings menu takes ours nested.
        /// </summary>
        internal static bool Apply(Harmony harmony, ManualLogSource log)
        {
            // Each hook is tried on its own, so a missing type or method costs only that hook.
            bool menuTaken = false, colorHooked = false, healthHooked = false;
            try
            {
                // AccessTools returns null when the type or method is not found, so the hook is
                // then skipped without an exception.
                MethodInfo setup = AccessTools.Method(
                    AccessTools.TypeByName("TooMuchHUD.HUDText"),
                    "Setup");
                if (setup != null)
                {
                    harmony.Patch(setup, prefix: new HarmonyMethod(typeof(TooMuchHudHooks), nameof(SetupPrefix)));
                    colorHooked = true;
                }
            }
            catch (Exception e)
            {
                log.LogWarning($"TooMuchHUD damage/heal colour hook failed: {e.Message}");
            }

            try
            {
                healthType = AccessTools.TypeByName("TooMuchHUD.HealthBarText");
                MethodInfo update = AccessTools.Method(healthType, "Update");
                if (update != null)
                {
                    harmony.Patch(update, postfix: new HarmonyMethod(typeof(TooMuchHudHooks), nameof(HealthPostfix)));
                    // The field is looked up only once Update is patched. If it is absent, colours
                    // still apply, but the forced redraw in RefreshHealthTexts does nothing.
                    lastHealthField = AccessTools.Field(healthType, "lastHealth");
                    healthHooked = true;
                }
            }
            catch (Exception e)
            {
                log.LogWarning($"TooMuchHUD health colour hook failed: {e.Message}");
            }

            try
            {
                MethodInfo menu = AccessTools.Method(
                    AccessTools.TypeByName("TooMuchHUD.StatusHUDMod"),
                    "CreateSettingsMenu");
                if (menu != null)
                {
                    harmony.Patch(menu, postfix: new HarmonyMethod(typeof(TooMuchHudHooks), nameof(MenuPostfix)));
                    menuTaken = true;
                }
            }
            catch (Exception e)
            {
                log.LogWarning($"TooMuchHUD menu hook failed: {e.Message}");
            }

            // Sharing the menu alone does not count; the colour buttons need a colour hook.
            AmmoNumbersPlugin.HasTooMuchHud = colorHooked || healthHooked;
            log.LogInfo("TooMuchHUD found: damage/heal colours " + (colorHooked ? "hooked" : "NOT hooked") +
                        ", health colour " + (healthHooked ? "hooked" : "NOT hooked") +
                        ", settings menu " + (menuTaken ? "shared" : "separate") + ".");
            return menuTaken;
        }

        /// <summary>
        /// The ref lets the prefix swap the colour before Setup uses it. Harmony binds the
        /// parameters by name, so c and isHealing must match Setup's own.
        /// </summary>
        private static void SetupPrefix(ref Color c, bool isHealing)
        {
            Color? picked = isHealing ? AmmoNumbersPlugin.HealOverride : AmmoNumbersPlugin.DamageOverride;
            if (picked != null)
            {
                c = picked.Value;
            }
        }

        /// <summary>The colour goes straight on the number's text, every update that sets one.</summary>
        private static void HealthPostfix(TextMeshProUGUI ___tm)
        {
            // Runs after every Update, so the override replaces whatever colour TooMuchHUD just
            // set. ___tm is its instance field tm, passed in by Harmony.
            Color? picked = AmmoNumbersPlugin.HealthOverride;
            if (picked != null && ___tm != null)
            {
                ___tm.color = picked.Value;
            }
        }

        private static void MenuPostfix(GameObject menu)
        {
            // A failure is logged and leaves TooMuchHUD's own menu in place.
            try
            {
                AmmoNumbersPlugin.BuildMenu(menu, true);
            }
            catch (Exception e)
            {
                Debug.LogWarning("[AmmoNumbers] could not add settings to the TooMuchHUD menu: " + e);
            }
        }

        /// <summary>
        /// The health numbers only redraw when the health changes: clearing the last drawn
        /// health makes every number take the new colour at once.
        /// </summary>
        internal static void RefreshHealthTexts()
        {
            if (healthType == null || lastHealthField == null)
            {
                return;
            }
            try
            {
                foreach (UnityEngine.Object number in UnityEngine.Object.FindObjectsOfType(healthType))
                {
                    // A value far from any real health, so the next Update sees a change and
                    // redraws in the new colour.
                    lastHealthField.SetValue(number, -99999f);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}

// Stand-in for the TooMuchHUD mod: only what AmmoNumbers reaches by name, namely its plug-in with its
// settings and settings menu, its floating damage and healing numbers, and the health number above a player.
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using TMPro;
using UnboundLib;
using UnboundLib.Utils.UI;
using UnityEngine;

namespace TooMuchHUD
{
    [BepInPlugin("com.Xomik.TooMuchHUD", "TooMuchHUD", "1.0.0")]
    public class StatusHUDMod : BaseUnityPlugin
    {
        /// <summary>Its settings and its own defaults: section, key, default.</summary>
        private static readonly (string Section, string Key, object Default)[] Defaults =
        {
            ("General", "Show Damage Numbers", true),
            ("General", "Show Health Numbers", false),
            ("General", "Show Player Name", true),
            ("General", "Show Health Bar", true),
            ("Visuals", "Health Text Size", 7f),
            ("Visuals", "Health Text Y-Offset", 60f),
            ("Visuals", "Health Bar Y-Offset", 50f),
            ("Visuals", "Player Name Y-Offset", -30f),
        };

        private readonly List<ConfigEntryBase> settings = new List<ConfigEntryBase>();

        private void Awake()
        {
            foreach ((string section, string key, object value) in Defaults)
            {
                settings.Add(value is bool on ? Config.Bind(section, key, on, key) : Config.Bind(section, key, (float)value, key));
            }
        }

        private void Start()
        {
            Unbound.RegisterMenu("TooMuchHUD", () => { }, CreateSettingsMenu, null, false);
        }

        /// <summary>A toggle for each switch and a slider for each size and offset.</summary>
        private void CreateSettingsMenu(GameObject menu)
        {
            MenuHandler.CreateText("TooMuchHUD", menu, out _, 60);
            for (int i = 0; i < Defaults.Length; i++)
            {
                if (settings[i] is ConfigEntry<bool> toggle)
                {
                    MenuHandler.CreateToggle(toggle.Value, Defaults[i].Key, menu, v => toggle.Value = v);
                }
                else if (settings[i] is ConfigEntry<float> slider)
                {
                    MenuHandler.CreateSlider(Defaults[i].Key, menu, 30, -100f, 100f, slider.Value, v => slider.Value = v, out _);
                }
            }
        }
    }

    /// <summary>A floating damage or healing number.</summary>
    public class HUDText : MonoBehaviour
    {
        /// <summary>TooMuchHUD's own colours, which whoever pops a number passes to Setup.</summary>
        public static readonly Color DamageColor = new Color(1f, 1f, 1f), HealColor = new Color(0.3f, 1f, 0.3f);

        private float amount;

        public static HUDText Pop(float amount, bool isHealing)
        {
            HUDText number = new GameObject(isHealing ? "Healing" : "Damage").AddComponent<HUDText>();
            number.amount = amount;
            number.Setup(isHealing ? HealColor : DamageColor, isHealing);
            return number;
        }

        public void Setup(Color c, bool isHealing)
        {
            TextMeshProUGUI tm = gameObject.AddComponent<TextMeshProUGUI>();
            tm.text = (isHealing ? "+" : "-") + amount;
            tm.color = c;
        }
    }

    /// <summary>The health number above a player.</summary>
    public class HealthBarText : MonoBehaviour
    {
        public float health = 100f;
        private TextMeshProUGUI tm;
        private float lastHealth;

        private void Awake()
        {
            tm = gameObject.AddComponent<TextMeshProUGUI>();
        }

        /// <summary>Redraws only when the health has changed, red at none to green at full.</summary>
        private void Update()
        {
            if (health != lastHealth)
            {
                lastHealth = health;
                float share = Math.Clamp(health / 100f, 0f, 1f);
                tm.text = health.ToString("0");
                tm.color = new Color(1f - share, share, 0f);
            }
        }
    }
}

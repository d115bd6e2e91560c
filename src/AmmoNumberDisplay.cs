using System;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AmmoNumbers
{
    /// <summary>
    /// The number in place of a gun's vanilla ammo blocks: it reads the gun's ammo every frame and
    /// follows the Display settings and the ammo colour.
    /// </summary>
    internal class AmmoNumberDisplay : MonoBehaviour
    {
        /// <summary>The game keeps the current count private, so it is read through Harmony.</summary>
        private static readonly AccessTools.FieldRef<GunAmmo, int> CurrentAmmo = AccessTools.FieldRefAccess<GunAmmo, int>("currentAmmo");

        /// <summary>How far a tick punches the scale up, and the seconds it takes to ease back.</summary>
        private const float Punch = 0.35f;
        private const float PunchTime = 0.15f;

        private GunAmmo ammo;
        private TextMeshProUGUI number;
        /// <summary>Measured from the vanilla blocks: where they sat, one block's size and its yellow.</summary>
        private Vector3 blocksAt;
        private float blockWidth, blockHeight;
        private Color yellow;

        /// <summary>The count on screen, which trails the real one while it counts down.</summary>
        private int shown = -1;
        private float sinceTick;
        private float punch;
        /// <summary>The SettingsVersion that the size, place and blocks were last set for.</summary>
        private int appliedVersion = -1;

        private void Start()
        {
            // GunAmmoStartPatch adds this once the gun's Start has laid out its blocks.
            ammo = GetComponent<GunAmmo>();
            Transform block = ammo.ammoBlocks.GetChild(0);
            blocksAt = ammo.ammoBlocks.localPosition;
            blockWidth = block.localScale.x;
            blockHeight = block.localScale.y;
            yellow = block.GetComponent<Image>().color;
            GameObject text = new GameObject("AmmoNumber");
            text.transform.SetParent(transform);
            number = text.AddComponent<TextMeshProUGUI>();
        }

        private void Update()
        {
            // A setting changed since the last frame reaches guns that already exist.
            if (appliedVersion != AmmoNumbersPlugin.SettingsVersion)
            {
                appliedVersion = AmmoNumbersPlugin.SettingsVersion;
                ammo.ammoBlocks.gameObject.SetActive(!AmmoNumbersPlugin.HideBlocks.Value);
                number.fontSize = AmmoNumbersPlugin.TextScale.Value * 2f * blockHeight;
                number.transform.localPosition = blocksAt + new Vector3(AmmoNumbersPlugin.OffsetX.Value * blockWidth, AmmoNumbersPlugin.OffsetY.Value * blockHeight, 0f);
            }
            int current = CurrentAmmo(ammo);
            // A reload shows at once, and so does everything when Animate is off.
            if (current > shown || !AmmoNumbersPlugin.Animate.Value)
            {
                shown = current;
            }
            if (current < shown)
            {
                // One step each CountDownStep of game time; a long frame takes several.
                sinceTick += Time.deltaTime;
                while (shown > current && sinceTick >= AmmoNumbersPlugin.CountDownStep.Value)
                {
                    sinceTick -= AmmoNumbersPlugin.CountDownStep.Value;
                    shown--;
                    punch = 1f;
                }
            }
            else
            {
                sinceTick = 0f;
            }
            punch = Math.Max(0f, punch - Time.deltaTime / PunchTime);
            float scale = 1f + Punch * punch;
            number.transform.localScale = new Vector3(scale, scale, 1f);
            number.text = AmmoNumbersPlugin.ShowMax.Value ? shown + " / " + ammo.maxAmmo : shown.ToString();
            number.color = shown == 0 ? AmmoNumbersPlugin.EmptyColor.Value : AmmoNumbersPlugin.AmmoOverride ?? yellow;
            // At 0 only the game's reload ring is left when HideWhenEmpty is on.
            number.gameObject.SetActive(shown > 0 || !AmmoNumbersPlugin.HideWhenEmpty.Value);
        }
    }
}

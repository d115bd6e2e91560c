using HarmonyLib;

namespace AmmoNumbers
{
    /// <summary>
    /// Gives every gun's ammo the number display once it starts, unless it already has one.
    /// </summary>
    [HarmonyPatch(typeof(GunAmmo), "Start")]
    internal static class GunAmmoStartPatch
    {
        private static void Postfix(GunAmmo __instance)
        {
            // Skipping guns that already carry a display keeps each gun at exactly one, whatever
            // added it first.
            if (__instance.GetComponent<AmmoNumberDisplay>() == null)
            {
                __instance.gameObject.AddComponent<AmmoNumberDisplay>();
            }
        }
    }
}

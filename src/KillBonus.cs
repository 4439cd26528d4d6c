using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace HowToFishBhops;

/// <summary>
/// Worth more kills while you're bhopping - the payoff for being fast.
///
/// Adds a "Bhop Speed" entry to the game's kill bonuses, growing with the square of how far you are
/// between sprint speed and top bhop speed.
/// </summary>
[HarmonyPatch]
public static class KillBonus
{
    [HarmonyPatch(typeof(KillScoreCalculator), "GetMeleeBonuses")]
    [HarmonyPostfix]
    private static void AfterMelee(ref System.Collections.Generic.List<Bonus> __result)
    {
        Add(ref __result);
    }

    [HarmonyPatch(typeof(KillScoreCalculator), "GetRangedBonuses")]
    [HarmonyPostfix]
    private static void AfterRanged(ref System.Collections.Generic.List<Bonus> __result)
    {
        Add(ref __result);
    }

    /// <summary>The kill worth multiplier at the current speed; 1 when there is no bonus.</summary>
    public static float CurrentWorth()
    {
        if (!Plugin.Enabled.Value || !Plugin.KillBonusEnabled.Value || !Player.LocalPlayer)
        {
            return 1f;
        }

        // Speed expressed as a multiple of sprint speed.
        float mult = Bhop.CurrentSpeed / Bhop.SprintSpeed;
        if (mult < Plugin.KillBonusMinSpeed.Value)
        {
            return 1f;
        }

        // Example: MaxSpeed 2.5, MaxBonus 4, speed 1.75x gives t = 0.5 and worth 1 + 4 × 0.25 = 2.
        // At 2.5x worth is 5. The 0.01 floor avoids dividing by zero when MaxSpeed is 1.
        float t = Mathf.Clamp01((mult - 1f) / Mathf.Max(0.01f, Plugin.MaxSpeed.Value - 1f));
        return 1f + Plugin.KillBonusMax.Value * t * t;
    }

    private static void Add(ref System.Collections.Generic.List<Bonus> bonuses)
    {
        // Any failure is only logged, so the game's own bonuses still apply.
        try
        {
            if (bonuses == null)
            {
                return;
            }

            float worth = CurrentWorth();
            // Tolerance so a worth of practically 1 adds no entry.
            if (worth <= 1.001f)
            {
                return;
            }

            float mult = Bhop.CurrentSpeed / Bhop.SprintSpeed;
            bonuses.Add(new Bonus($"Bhop Speed {mult:0.0}x", worth));
            // Assigning through ref hands the caller a new list sorted by worth, highest first.
            bonuses = bonuses.OrderByDescending(b => b.Worth).ToList();
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogWarning("Bhop kill bonus failed: " + e.Message);
        }
    }
}

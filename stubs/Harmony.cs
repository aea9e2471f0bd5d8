// Stand-in for HarmonyX's Harmony.UnpatchSelf, which the real Lib.Harmony package lacks: it hands on to UnpatchAll(Id).
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) { harmony.UnpatchAll(harmony.Id); }
    }
}

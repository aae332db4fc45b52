// Stand-in for HarmonyX's HarmonyWrapSafe attribute, which Lib.Harmony lacks. It is a plain
// attribute: Lib.Harmony ignores it, so a failing patch is not wrapped.
namespace HarmonyLib;

[AttributeUsage(AttributeTargets.Method)]
public class HarmonyWrapSafeAttribute : Attribute { }

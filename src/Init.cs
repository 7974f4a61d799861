/*
 * At mod load, applies this assembly's Harmony patches under the PathSmoothing ID.
 */
using System.Reflection;
using HarmonyLib;

public class Init : IModApi
{
    public void InitMod(Mod _modInstance)
    {
        Harmony.CreateAndPatchAll(typeof(Init).Assembly, "PathSmoothing");
    }
}

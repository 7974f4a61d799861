/*
 * Slows every EntityEnemy by scaling its six move speeds by Coeff after they are copied from its
 * entity class; for example, a speed of 1.5 becomes 1.38.
 */
using HarmonyLib;

namespace PathSmoothing;

public static class MovementSpeedAdjustment
{
	private const float Coeff = 0.92f;

	[HarmonyPatch(typeof(EntityAlive), nameof(EntityAlive.CopyPropertiesFromEntityClass))]
	static class Patches__EntityAlive__CopyPropertiesFromEntityClass
	{
		static void Postfix(
			EntityAlive __instance,
			ref float ___moveSpeed,
			ref float ___moveSpeedNight,
			ref float ___moveSpeedAggro,
			ref float ___moveSpeedAggroMax,
			ref float ___moveSpeedPanic,
			ref float ___moveSpeedPanicMax)
		{
			// Other EntityAlive types keep their class speeds.
			if (__instance is EntityEnemy)
			{
				___moveSpeed *= Coeff;
				___moveSpeedNight *= Coeff;
				___moveSpeedAggro *= Coeff;
				___moveSpeedAggroMax *= Coeff;
				___moveSpeedPanic *= Coeff;
				___moveSpeedPanicMax *= Coeff;
			}
		}
	}
}

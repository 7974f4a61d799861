// The mod's jobs, each through the patches that InitMod applies, on the example's world.
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using PathSmoothing;
using Xunit;

// One class, so that no two tests touch the process-wide patches and static state at once.
public partial class Tests
{
	readonly StringWriter log = new();

	static Tests() => Example.LoadMod();

	public Tests()
	{
		Common.Enable();
		Example.BuildWorld();
		Common.UpdateProperties();
		Console.SetOut(log);
	}

	[Fact]
	public void InitModAppliesEveryPatch()
	{
		int patches = Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo)
			.Sum(i => i.Prefixes.Concat(i.Postfixes).Concat(i.Transpilers).Count(p => p.owner == "PathSmoothing"));
		Assert.Equal(8, patches);
	}
}

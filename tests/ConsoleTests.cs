// The console command, run as the game console runs a line.
using System.IO;
using System.Text.RegularExpressions;
using HarmonyLib;
using PathSmoothing;
using Xunit;

public partial class Tests
{
	/// <summary>
	/// True while any patch's owner is "PathSmoothing".
	/// </summary>
	static bool Enabled => Harmony.HasAnyPatches("PathSmoothing");

	[Fact]
	public void NoWordToggles()
	{
		// The constructor has enabled the mod, so the first call turns it off and the second name
		// turns it back on.
		Example.RunCommand("ps");
		Assert.False(Enabled);
		Example.RunCommand("pathsmoothing");
		Assert.True(Enabled);
	}

	[Fact]
	public void WordsEnableAndDisable()
	{
		Example.RunCommand("ps 0");
		Assert.False(Enabled);
		Example.RunCommand("ps 5");
		Assert.True(Enabled);
		Example.RunCommand("ps false");
		Assert.False(Enabled);
		Example.RunCommand("ps true");
		Assert.True(Enabled);
	}

	[Fact]
	public void ReloadAppliesTheModsConfig()
	{
		Mod mod = Mod.Loaded[0];
		string root = mod.Path;
		mod.Path = Directory.CreateTempSubdirectory().FullName;
		try
		{
			string file = Path.Combine(Directory.CreateDirectory(Path.Combine(mod.Path, "Config")).FullName, "worldglobal.xml");
			// Textual replacement over the whole file, turning MotionOffset's 0.05 into 0.3 and
			// StopRange's 0.8 into 0.
			File.WriteAllText(file, File.ReadAllText(Path.Combine(root, "Config/worldglobal.xml")).Replace("0.05", "0.3").Replace("0.8", "0"));
			Example.RunCommand("ps reload");
			Assert.Equal(0.3f, Common.MotionOffset);
			// Zero falls back to the default.
			Assert.Equal(0.8f, Common.StopRange);

			// Unclosed XML makes XDocument.Load throw. XmlPatcher then skips the callback, so the
			// earlier values stay.
			File.WriteAllText(file, "<configs>");
			Example.RunCommand("ps reload");
			Assert.Contains("WRN Failed to reload worldglobal.xml.", log.ToString());
			Assert.Equal(0.3f, Common.MotionOffset);
		}
		finally
		{
			// Restores the real folder, so later tests load the shipped config.
			Directory.Delete(mod.Path, true);
			mod.Path = root;
		}
	}

	[Fact]
	public void MonitorLogsOnceAWindowUntilStopped()
	{
		Example.RunCommand("ps monitor 2 1");
		Example.RunSeconds(3);
		Assert.InRange(Regex.Count(log.ToString(), @"WRN 2: 0\.\d+"), 2, 3);

		// A new monitor averages its own entity alone, over its whole window: the player stands,
		// then moves for one second and stands for the next.
		Example.RunCommand("ps monitor 1 2");
		// Steps a twentieth of a second at a time until entity 1's first line appears, so the
		// window measured below starts just after a log.
		for (int tick = 0; tick < 40 && !log.ToString().Contains("WRN 1: "); tick++)
			Example.RunSeconds(0.05f);
		Assert.Matches(@"WRN 1: 0\s", log.ToString());
		// The player has no target or path, so its move helper stays inactive and leaves this
		// motion untouched for the whole second.
		Example.Player.motion = new(0.1f, 0, 0);
		Example.RunSeconds(1);
		Example.Player.motion = default;
		Example.RunSeconds(1);
		Assert.Matches(@"WRN 1: 0\.05\s", log.ToString());

		Example.RunCommand("ps monitor stop");
		// Counts the warnings after the stop. Three more seconds must add none.
		int logged = Regex.Count(log.ToString(), "WRN ");
		Example.RunSeconds(3);
		Assert.Equal(logged, Regex.Count(log.ToString(), "WRN "));
	}
}

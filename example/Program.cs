// The game's part: loads the mod from the repo root as the game loads a mod folder, builds a small
// world in the stand-in, then runs each console line from standard input and the world for a
// second after it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

public static class Example
{
	public static readonly List<ConsoleCmdAbstract> Commands = [];
	public static EntityAlive Player, Zombie;

	public static void Main()
	{
		LoadMod();
		BuildWorld();
		for (string line; (line = Console.ReadLine()) != null;)
		{
			RunCommand(line);
			RunSeconds(1);
			Console.WriteLine($"zombie at {Zombie.position}, {(Player.position - Zombie.position).magnitude:F2} m from the player");
		}
	}

	// ModInfo.xml names the mod; its IModApi class starts it and its console commands register.
	public static void LoadMod()
	{
		string folder = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(folder, "ModInfo.xml")))
			folder = Path.GetDirectoryName(folder);
		var mod = new Mod { Name = (string)XDocument.Load(Path.Combine(folder, "ModInfo.xml")).Root.Element("Name").Attribute("value"), Path = folder };
		Mod.Loaded.Add(mod);
		foreach (var type in typeof(Init).Assembly.GetTypes())
			if (typeof(IModApi).IsAssignableFrom(type))
				((IModApi)Activator.CreateInstance(type)).InitMod(mod);
			else if (type.IsSubclassOf(typeof(ConsoleCmdAbstract)))
				Commands.Add((ConsoleCmdAbstract)Activator.CreateInstance(type));
	}

	// A 12 x 12 graph with a short wall, the player at one corner and a zombie with a weapon of
	// range 2 approaching from the other.
	public static void BuildWorld()
	{
		ThreadManager.RunCoroutineSync(XmlPatcher.LoadAndPatchConfig("worldglobal", WorldGlobalFromXml.Reload));
		var graph = new Pathfinding.LayerGridGraph(12, 12);
		for (int z = 2; z < 5; z++)
			graph.NodeAt(7, z).Walkable = false;
		Pathfinding.AstarPath.active = new() { graph = graph };
		GameManager.Instance = new();
		Physics.Obstacles.Clear();
		Player = new EntityAlive { entityId = 1, position = new(10.5f, 0, 10.5f) };
		Zombie = new EntityEnemy
		{
			entityId = 2,
			position = new(1.5f, 0, 1.5f),
			attackTarget = Player,
			entityClass = new() { moveSpeed = 1, moveSpeedNight = 2, moveSpeedAggro = 3, moveSpeedAggroMax = 4, moveSpeedPanic = 5, moveSpeedPanicMax = 6 },
			inventory = new() { holdingItem = new() { Actions = [new() { Range = 2 }] } },
			aiManager = new(new EAIApproachAndAttackTarget()),
		};
		GameManager.Instance.World.SpawnEntity(Player);
		GameManager.Instance.World.SpawnEntity(Zombie);
	}

	// As the game console runs a line: the command named by the first word gets the rest. An
	// empty line only lets the world run.
	public static void RunCommand(string line)
	{
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		try
		{
			if (words.Length > 0)
				Commands.First(c => c.getCommands().Contains(words[0])).Execute([.. words.Skip(1)], default);
		}
		catch (Exception e)
		{
			Console.WriteLine("ERR " + e.Message);
		}
	}

	public static void RunSeconds(float seconds)
	{
		for (int i = 0; i < seconds * 20; i++)
			GameManager.Instance.World.Tick();
	}
}

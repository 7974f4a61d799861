// Stand-in for the game: mods and their start, logging, the console, config loading, and a small
// world whose entities find paths to their targets and move along them, 20 ticks a second.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using GamePath;
using UnityEngine;

public interface IModApi
{
	void InitMod(Mod _modInstance);
}

public class Mod
{
	public static readonly List<Mod> Loaded = [];
	public string Name, Path;
}

public static class Log
{
	public static void Out(string text) => Console.WriteLine("INF " + text);
	public static void Warning(string text) => Console.WriteLine("WRN " + text);
}

public struct CommandSenderInfo;

public abstract class ConsoleCmdAbstract
{
	public abstract void Execute(List<string> _params, CommandSenderInfo _senderInfo);
	public abstract string[] getCommands();
	public abstract string getDescription();
	public virtual string getHelp() => null;
	public virtual bool IsExecuteOnClient => true;
}

public class XmlFile(XDocument xmlDoc)
{
	public readonly XDocument XmlDoc = xmlDoc;
}

public static class XmlPatcher
{
	// The game's config file with each loaded mod's appends; the callback gets it only when all of it loads.
	public static IEnumerator LoadAndPatchConfig(string name, Action<XmlFile> callback)
	{
		XDocument doc = null;
		try
		{
			doc = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Data/Config", name + ".xml"));
			foreach (var file in Mod.Loaded.Select(m => Path.Combine(m.Path, "Config", name + ".xml")).Where(File.Exists))
				foreach (var append in XDocument.Load(file).Root.Elements("append"))
					foreach (var target in doc.XPathSelectElements((string)append.Attribute("xpath")))
						target.Add(append.Elements());
		}
		catch (Exception e)
		{
			Log.Warning($"Loading {name}.xml failed: {e.Message}");
			doc = null;
		}

		yield return null;
		if (doc != null)
			callback(new XmlFile(doc));
	}
}

public static class ThreadManager
{
	public static void RunCoroutineSync(IEnumerator routine)
	{
		while (routine.MoveNext())
			if (routine.Current is IEnumerator inner)
				RunCoroutineSync(inner);
	}
}

public class DynamicProperties : Dictionary<string, string>
{
	// Zero where the property is missing.
	public float GetFloat(string key) => TryGetValue(key, out var value) ? float.Parse(value, CultureInfo.InvariantCulture) : 0;
}

public static class WorldEnvironment
{
	public static readonly DynamicProperties Properties = [];
}

public static class WorldGlobalFromXml
{
	public static void Reload(XmlFile file)
	{
		WorldEnvironment.Properties.Clear();
		foreach (var property in file.XmlDoc.Root.Element("environment").Elements("property"))
			WorldEnvironment.Properties[(string)property.Attribute("name")] = (string)property.Attribute("value");
	}
}

public class GameTimer
{
	public static readonly GameTimer Instance = new();
	public ulong ticks;
}

public class GameManager : MonoBehaviour
{
	/// <summary>
	/// Made with new, as the world's entities also are; in Unity a MonoBehaviour created with new
	/// belongs to no GameObject and Unity warns about it, while here it is a plain object.
	/// </summary>
	public static GameManager Instance = new();
	public readonly World World = new();
}

public class World
{
	public readonly List<EntityAlive> Entities = [];

	public EntityAlive GetEntity(int entityId) => Entities.Find(e => e.entityId == entityId);

	public void SpawnEntity(EntityAlive entity)
	{
		entity.CopyPropertiesFromEntityClass();
		Entities.Add(entity);
	}

	public void Tick()
	{
		foreach (var entity in Entities)
			entity.OnUpdateLive();
		MonoBehaviour.StepCoroutines();
		GameTimer.Instance.ticks++;
	}
}

public class EntityClass
{
	public float moveSpeed, moveSpeedNight, moveSpeedAggro, moveSpeedAggroMax, moveSpeedPanic, moveSpeedPanicMax;
}

public class ItemAction
{
	public float Range;
}

public class ItemClass
{
	public ItemAction[] Actions;
}

public class Inventory
{
	public ItemClass holdingItem;
}

public class CharacterControllerAbstract
{
	public float radius = 0.3f;
	public float GetRadius() => radius;
}

public class EAIBase
{
	public EntityAlive theEntity;
}

public class EAIApproachAndAttackTarget : EAIBase;

public class EAIDestroyArea : EAIBase
{
	// The block attack goes on only while the entity stands at the end of its path.
	public bool Continue() => theEntity.path != null && theEntity.path.NodeCountRemaining() <= 2;
}

public class EAITaskEntry
{
	public EAIBase action;
}

public class EAITaskList
{
	public List<EAITaskEntry> executing = [];
	public List<EAITaskEntry> GetExecutingTasks() => executing;
}

public class EAIManager(params EAIBase[] executing)
{
	// Private, as in the game: the mod reads it by reflection.
	readonly EAITaskList tasks = new() { executing = [.. executing.Select(a => new EAITaskEntry { action = a })] };
}

public class EntityMoveHelper(EntityAlive entity)
{
	public EntityAlive entity = entity;
	public bool IsActive, IsBlocked, CanBreakBlocks = true;
	public Vector3 moveToPos;

	public void SetMoveTo(Vector3 pos, bool canBreakBlocks)
	{
		moveToPos = pos;
		CanBreakBlocks = canBreakBlocks;
		IsActive = true;
	}

	public void Stop()
	{
		IsActive = false;
		entity.motion = default;
	}

	// A step toward the move-to point at the entity's speed. At the end of its path with its target
	// out of reach, the entity is blocked.
	public void UpdateMoveHelper()
	{
		PathEntity path = entity.path;
		EntityAlive target = entity.GetAttackTarget();
		IsBlocked = path != null && path.NodeCountRemaining() <= 2 && target && (target.position - entity.position).magnitude > entity.inventory.holdingItem.Actions[0].Range;
		if (!IsActive)
			return;

		Vector3 toGo = moveToPos - entity.position;
		float step = entity.moveSpeedAggro / 20;
		entity.motion = toGo.magnitude > step ? toGo.normalized * step : toGo;
		entity.position += entity.motion;
	}
}

public class EntityAlive : MonoBehaviour
{
	public int entityId;
	public Vector3 motion;
	public float height = 1.8f;
	public float moveSpeed, moveSpeedNight, moveSpeedAggro, moveSpeedAggroMax, moveSpeedPanic, moveSpeedPanicMax;
	public EntityClass entityClass = new();
	public EntityAlive attackTarget;
	public Inventory inventory;
	public EAIManager aiManager;
	public CharacterControllerAbstract m_characterController = new();
	public PathEntity path;
	public readonly EntityMoveHelper moveHelper;
	readonly ASPPathFinder pathFinder;

	public EntityAlive()
	{
		moveHelper = new(this);
		pathFinder = new() { entity = this };
	}

	public Vector3 position { get => transform.position; set => transform.position = value; }

	public EntityAlive GetAttackTarget() => attackTarget;

	public Vector3 GetVelocityPerSecond() => motion * 20;

	public void FindPath(Vector3 targetPos) => pathFinder.Calculate(position, targetPos);

	public void CopyPropertiesFromEntityClass()
	{
		moveSpeed = entityClass.moveSpeed;
		moveSpeedNight = entityClass.moveSpeedNight;
		moveSpeedAggro = entityClass.moveSpeedAggro;
		moveSpeedAggroMax = entityClass.moveSpeedAggroMax;
		moveSpeedPanic = entityClass.moveSpeedPanic;
		moveSpeedPanicMax = entityClass.moveSpeedPanicMax;
	}

	// A tick: a new path to the target once a second, then a step along the path.
	public void OnUpdateLive()
	{
		if (attackTarget && GameTimer.Instance.ticks % 20 == 0)
			FindPath(attackTarget.position);
		if (path?.points.Length > 0)
		{
			if ((path.points[path.currentPathIndex].projectedLocation - position).magnitude < 0.01f && path.NodeCountRemaining() > 1)
				path.currentPathIndex++;
			moveHelper.SetMoveTo(path.points[path.currentPathIndex].projectedLocation, false);
		}

		moveHelper.UpdateMoveHelper();
	}
}

public class EntityEnemy : EntityAlive;

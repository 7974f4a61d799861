/*
 * A console command, aliased ps, that toggles or tunes the mod. Execute checks its arguments in
 * order. With no arguments it toggles by whether any patches are applied. Monitor starts or stops
 * motion sampling in Utils. Reload re-reads worldglobal.xml and refreshes Common's properties.
 * Otherwise an integer or boolean sets the state, and any other text does nothing.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Pathfinding;
using UnityEngine;

namespace PathSmoothing;

public class ConsoleCmdPathSmoothing : ConsoleCmdAbstract
{
	public override void Execute(List<string> _params, CommandSenderInfo _senderInfo)
	{
		if (_params.Count == 0)
		{
			if (!Harmony.HasAnyPatches("PathSmoothing"))
				Enable();
			else Disable();
			
			return;
		}

		if (_params.Count > 0)
		{
			// Monitor needs both an entity id and a window length, or only "stop"; other short
			// forms fall through to the other checks.
			if ((_params.Count > 2 || _params.Count == 2 && _params[1].ToLower() == "stop") && _params[0].ToLower() == "monitor")
			{
				Monitor(_params);
				return;
			}
			
			if (_params[0].ToLower() == "reload")
			{
				Log.Out("Reloading worldglobal.xml...");

				XmlFile xmlFile = null;

				// Runs the XML load-and-patch coroutine to completion on this thread, so xmlFile
				// is already set, or still null, when the next line checks it.
				ThreadManager.RunCoroutineSync(XmlPatcher.LoadAndPatchConfig("worldglobal", _file => xmlFile = _file));

				if (xmlFile is not null)
				{
					WorldGlobalFromXml.Reload(xmlFile);
					// Common caches the motion offset and stop range, so without this call the
					// reloaded values would not take effect.
					Common.UpdateProperties();
					Log.Out("Reloaded worldglobal.xml.");
				}
				else
				{
					Log.Warning("Failed to reload worldglobal.xml. :(");
				}

				return;
			}

			if (int.TryParse(_params[0], out int num))
			{
				// Zero disables and positive values enable; a negative number changes nothing.
				if (num == 0)
					Disable();
				else if (num > 0)
					Enable();
			}
			else if (bool.TryParse(_params[0], out bool state))
			{
				// bool.TryParse ignores case, so "TRUE" and "false" both work here.
				if (state) Enable();
				else Disable();
			}
		}
	}

	private static void Monitor(List<string> @params)
	{
		if (@params[1].ToLower() == "stop")
		{
			Utils.StopMonitoring();
		}
		else
		{
			// Both values are parsed as integers; "monitor 171 3" samples entity 171 with a window
			// of 3.
			var entityId = int.Parse(@params[1]);
			var windowTime = int.Parse(@params[2]);
			
			Utils.MonitorEntity(entityId, windowTime);
		}
	}

	private static void Enable()
	{
		Log.Out("Enabling PathSmoothing...");
		Common.Enable();
	}
	
	private static void Disable()
	{
		Log.Out("Disabling PathSmoothing...");
		Common.Disable();
	}

	public override string[] getCommands()
		=> ["pathsmoothing", "ps"];

	public override string getDescription()
		=> "Toggles the PathSmoothing mod functionality.";

	public override string getHelp()
		=> @"Usage: PathSmoothing [enable:int/bool]

Toggles the PathSmoothing mod. Positive integer or true boolean values will
enable, zero or false boolean values will disable. If no parameter is
given, the command will toggle based on current state.

Due to how the mod works, disabling won't fully disable the path
smoothing for existing zombies, but will affect new ones after the time 
when command the command was executed.

Aliases: ps";

	public override bool IsExecuteOnClient => false;
}

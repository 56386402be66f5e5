// The host's part, played by the stand-ins in stubs/: the game builds its scene, the loader calls the
// mod as it does (OnNewGame, OnLoad, OnSave), the engine runs frames, and the player gives input.
using System;
using TheRusckoRestorationProject;
using UnityEngine;
using RusckoMod = TheRusckoRestorationProject.TheRusckoRestorationProject;

static class Program
{
	static RusckoMod mod;

	static void Main()
	{
		Load(newGame: true);
		Console.WriteLine("Poster in the shop: " + (GameObject.Find("REPAIRSHOP/RUSCKORESTORATION") != null)
			+ ", order service: " + (GameObject.Find("RUSCKORESTORATION").GetComponent<FleetariRusckoService>() != null));
		Console.WriteLine("Inspection service: " + (GameObject.Find("RUSCKOINSPECTION").GetComponent<LindellInspectionService>() != null)
			+ ", gauge materials: " + RusckoMod.gaugeMaterialDictionary.Count
			+ ", hive remover on the van: " + (GameScene.Van.GetComponent<HiveRemover>() != null));
		GameScene.WaspHive.SendEvent("KILL");
		Console.WriteLine("Wasps killed, nest shown: " + GameScene.Van.transform.Find("WaspHive/Nest").gameObject.activeSelf);

		mod.OnSave();
		Load(newGame: false);
		Console.WriteLine("Loaded again from " + Application.persistentDataPath);
	}

	static void Load(bool newGame)
	{
		GameScene.Build();
		mod = new RusckoMod();
		if (newGame) mod.OnNewGame();
		mod.OnLoad();
		Engine.Run(0.5f);
	}
}

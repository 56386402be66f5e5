// The host's part, played by the stand-ins in stubs/: the game builds its scene, the loader calls the
// mod as it does (OnNewGame, OnLoad, OnSave), the engine runs frames, and the player gives input.
using System;
using HutongGames.PlayMaker;
using TheRusckoRestorationProject;
using UnityEngine;
using RusckoMod = TheRusckoRestorationProject.TheRusckoRestorationProject;

static class Program
{
	static RusckoMod mod;

	static void Main()
	{
		Console.WriteLine("== Load (a new game)");
		Load(newGame: true);
		var service = GameObject.Find("RUSCKORESTORATION").GetComponent<FleetariRusckoService>();
		Console.WriteLine("Poster and order service in the shop: " + (service != null)
			+ "; inspection service: " + (GameObject.Find("RUSCKOINSPECTION").GetComponent<LindellInspectionService>() != null)
			+ "; gauge materials: " + RusckoMod.gaugeMaterialDictionary.Count + "; Fleetari's key shown: " + service.rusckoKey.activeSelf);
		GameScene.WaspHive.SendEvent("KILL");
		Console.WriteLine("Wasps killed, nest shown: " + GameScene.Van.transform.Find("WaspHive/Nest").gameObject.activeSelf);

		Console.WriteLine("== The restoration order");
		Player.VanKey = 1;
		Player.Money = 5000f;
		Player.Day = 3;
		Player.DriveVanTo(GameScene.ShopYard);
		Player.AimAtFace(GameObject.Find("RUSCKORESTORATION").transform.GetChild(0).gameObject, 1f);
		Engine.Run(0.2f);
		Show("Van in the yard, key in hand, poster aimed at");
		Player.Click();
		Show("Clicked with too little money; ordered: " + service.fleetariOrdered);
		Player.Money = 40000f;
		Player.Click();
		Engine.Run(0.5f);
		Show("Clicked with 40000 MK; ordered: " + service.fleetariOrdered + ", due day " + service.fleetariDay
			+ ", Ferndale key " + FsmVariables.GlobalVariables.FindFsmInt("PlayerKeyFerndale").Value);
		Player.Aim(GameScene.VanHome, GameScene.ShopYard);
		GameScene.Order.SendEvent("CALL");
		Console.WriteLine("Far from the shop, the order's state " + GameScene.Order.ActiveStateName + " reads distance "
			+ GameScene.Order.FsmVariables.FindFsmFloat("Distance").Value);
		GameScene.Fleetari.SetActive(false);
		Player.Day = 2;
		Engine.Run(1.1f);
		Console.WriteLine("Due day with Fleetari away; restored: " + (GameScene.Van.GetComponent<RusckoRestoration>() != null));

		mod.OnSave();
		Load(newGame: false);
		Player.Day = 3;
		Engine.Run(1.1f);
		service = GameObject.Find("RUSCKORESTORATION").GetComponent<FleetariRusckoService>();
		Console.WriteLine("Saved, loaded, a day later with Fleetari back; restored: " + (GameScene.Van.GetComponent<RusckoRestoration>() != null)
			+ ", phone RepairReady: " + GameScene.Phone.FsmVariables.GetFsmBool("RepairReady").Value);
		Player.AimAt(service.rusckoKey, new Vector3(0, 0.5f, 0.5f));
		Show("Key aimed at");
		Player.Use();
		Engine.Frame();
		Console.WriteLine("Key picked up; service left: " + (GameObject.Find("RUSCKORESTORATION").GetComponent<FleetariRusckoService>() != null)
			+ ", ignition back: " + GameScene.Van.transform.Find("LOD/Dashboard/Knobs/Ignition").gameObject.activeSelf);
		var drivetrain = GameScene.Van.GetComponent<Drivetrain>();
		drivetrain.gear = 2;
		drivetrain.rpm = 2000f;
		Engine.Run(0.2f);
		Console.WriteLine("Restored van: new body part " + GameScene.Van.transform.Find("PIVOT/ruscko_body/RusckoBody(Clone)").name
			+ ", shift time " + drivetrain.shiftTime + ", front steering " + GameScene.Van.GetComponent<Axles>().frontAxle.leftWheel.maxSteeringAngle
			+ ", power in 2nd gear at 2000 rpm " + drivetrain.powerMultiplier);
	}

	static void Load(bool newGame)
	{
		GameScene.Build();
		mod = new RusckoMod();
		if (newGame) mod.OnNewGame();
		mod.OnLoad();
		Engine.Run(0.5f);
	}

	static void Show(string step)
	{
		Console.WriteLine(step + ": \"" + Player.Interaction + "\", subtitle \"" + Player.Subtitle + "\", money " + Player.Money);
	}
}

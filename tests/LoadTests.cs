using System.IO;
using HutongGames.PlayMaker;
using TheRusckoRestorationProject;
using UnityEngine;
using Xunit;

public class LoadTests
{
	[Fact]
	public void NewGameWritesTheDefaults()
	{
		GameScene.Build();
		SaveUtility.WriteFile(new SaveData { keysPickedup = true, fleetariDay = 4 });
		new TheRusckoRestorationProject.TheRusckoRestorationProject().OnNewGame();
		Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "TheRusckoRestorationProject.xml")));
		var save = SaveUtility.ReadFile<SaveData>();
		Assert.False(save.keysPickedup);
		Assert.Equal(0, save.fleetariDay);
		Assert.Equal(1, save.frontInteriorLightState);
		Assert.Equal(new SaveData().rackPosition.ToString(), save.rackPosition.ToString());
	}
}

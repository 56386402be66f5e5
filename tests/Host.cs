using System;
using TheRusckoRestorationProject;
using UnityEngine;
using Xunit;
using RusckoMod = TheRusckoRestorationProject.TheRusckoRestorationProject;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The host's part, as the example plays it: the game's scene, then the loader's calls.</summary>
static class Host
{
    /// <summary>The mod the last Start created.</summary>
    public static RusckoMod Mod;

    public static RusckoMod Start(bool newGame = true, Action beforeLoad = null)
    {
        GameScene.Build();
        beforeLoad?.Invoke();
        Mod = new RusckoMod();
        if (newGame) Mod.OnNewGame();
        Mod.OnLoad();
        Engine.Run(0.5f);
        return Mod;
    }

    /// <summary>Loads a save whose keys were picked up, which gives the restored van.</summary>
    public static RusckoMod StartRestored(SaveData save = null)
    {
        save = save ?? new SaveData();
        save.keysPickedup = save.restorationDone = true;
        SaveUtility.WriteFile(save);
        return Start(newGame: false);
    }

    /// <summary>Saves, then loads that save into a fresh scene.</summary>
    public static RusckoMod SaveAndLoad()
    {
        Mod.OnSave();
        return Start(newGame: false);
    }
}

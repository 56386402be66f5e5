/*
 * Checks the restoration order at Fleetari's repair shop. The poster offers it only with the van
 * key, the van in the shop yard, Fleetari active and no normal order open. Paying 29 999 MK lends
 * the Ferndale and makes the Order machine report a Distance of zero. When Player.Day reaches the
 * due day of 2 with Fleetari present, the van is restored. Picking up the Ruscko key ends the
 * service and the loan, and an open or finished order comes back after a save and load.
 */
using System.Linq;
using HutongGames.PlayMaker;
using TheRusckoRestorationProject;
using UnityEngine;
using Xunit;

public class OrderTests
{
    /// <summary>
    /// These are looked up by name on each access, so they follow the scene that Host.SaveAndLoad
    /// rebuilds and give null once the object is gone.
    /// </summary>
    static GameObject Poster => GameObject.Find("RUSCKORESTORATION").transform.GetChild(0).gameObject;
    static FleetariRusckoService Service => GameObject.Find("RUSCKORESTORATION").GetComponent<FleetariRusckoService>();
    static float Distance => GameScene.Order.FsmVariables.FindFsmFloat("Distance").Value;

    /// <summary>The van in the yard, its key in hand, the poster aimed at.</summary>
    static void AtThePoster(float money)
    {
        // The order is placed on day 3. The tests later set Player.Day to 2 for the due day that
        // fleetariDay records, and to 1 for a day that is not due.
        Player.VanKey = 1;
        Player.Money = money;
        Player.Day = 3;
        Player.DriveVanTo(GameScene.ShopYard);
        Player.AimAtFace(Poster, 1f);
        Engine.Run(0.2f);
    }

    /// <summary>A new game in which the restoration is ordered.</summary>
    static void Order()
    {
        Host.Start();
        AtThePoster(40000f);
        Player.Click();
    }

    [Fact]
    public void OrderingWithTheMoneyPlacesTheOrderAndLendsTheFerndale()
    {
        Host.Start();
        AtThePoster(40000f);
        Assert.True(Player.Gui("GUIbuy"));
        Assert.Equal(" Ruscko Restoration: 29 999 MK ", Player.Interaction);
        // The speech is started so that the asserts below can show that placing the order stops
        // it.
        GameScene.FleetariSpeech.Play();

        Player.Click();
        Engine.Run(0.5f);
        // 40000 - 29999 = 10001. Fleetari's own machine stays off while he speaks, and 5 seconds
        // later the subtitle is cleared and his machine is back on.
        Assert.Equal(10001f, Player.Money);
        Assert.True(Service.fleetariOrdered);
        Assert.Equal(1, FsmVariables.GlobalVariables.FindFsmInt("PlayerKeyFerndale").Value);
        Assert.Equal("You can take my Ferndale if you need to get back home.", Player.Subtitle);
        Assert.False(GameScene.FleetariSpeech.isPlaying);
        Assert.False(GameScene.Fleetari.GetComponent<PlayMakerFSM>().enabled);
        Assert.Equal(2, Service.fleetariDay);
        Assert.False(GameScene.Van.transform.Find("LOD/Dashboard/Knobs/Ignition").gameObject.activeSelf);
        Assert.False(GameScene.Fleetari.transform.Find("Brochure").gameObject.activeSelf);
        Assert.True(Service.rusckoKey.activeSelf);
        Assert.Null(Poster.GetComponent<PosterHandler>());

        Engine.Run(5f);
        Assert.Equal("", Player.Subtitle);
        Assert.True(GameScene.Fleetari.GetComponent<PlayMakerFSM>().enabled);
    }

    [Fact]
    public void ThePosterGivesNoPromptWithoutTheKeyTheVanFleetariOrWithANormalOrderOpen()
    {
        Host.Start();
        AtThePoster(40000f);
        // Each block below takes away one condition in turn: the key, the van in the yard,
        // Fleetari, and then an open normal order. The last block also shows that a click with no
        // prompt orders nothing.
        Player.VanKey = 0;
        Engine.Run(0.2f);
        Assert.False(Player.Gui("GUIbuy"));

        Player.VanKey = 1;
        Player.DriveVanTo(GameScene.VanHome);
        Assert.False(Player.Gui("GUIbuy"));

        Player.DriveVanTo(GameScene.ShopYard);
        GameScene.Fleetari.SetActive(false);
        Engine.Run(0.2f);
        Assert.False(Player.Gui("GUIbuy"));

        GameScene.Fleetari.SetActive(true);
        GameScene.Order.FsmVariables.FindFsmBool("_Order").Value = true;
        Engine.Run(0.2f);
        Assert.False(Player.Gui("GUIbuy"));
        Player.Click();
        Assert.False(Service.fleetariOrdered);
    }

    [Fact]
    public void WithoutTheMoneyNothingIsOrderedAndThePosterCanBeClickedAgain()
    {
        Host.Start();
        AtThePoster(100f);
        Player.Click();
        // 100 is below 29 999, so nothing is charged or rung up and the prompt stays. With exactly
        // 29 999 the same poster then accepts the click and leaves 0.
        Engine.Run(0.2f);
        Assert.Equal(100f, Player.Money);
        Assert.False(Service.fleetariOrdered);
        Assert.Equal(0f, GameScene.Register.FsmVariables.GetFsmFloat("Total").Value);
        Assert.Equal(" Ruscko Restoration: 29 999 MK ", Player.Interaction);

        Player.Money = 29999f;
        Player.Click();
        Assert.True(Service.fleetariOrdered);
        Assert.Equal(0f, Player.Money);
    }

    [Fact]
    public void TheLoanZeroesTheOrdersDistanceUntilTheKeyIsPickedUp()
    {
        Host.Start();
        // Before any order, CALL gives the real distance between the placed points, over 50.
        Player.Aim(GameScene.VanHome, GameScene.ShopYard);
        GameScene.Order.SendEvent("CALL");
        Assert.True(Distance > 50f);
        AtThePoster(40000f);
        Player.Click();
        Player.Aim(GameScene.VanHome, GameScene.ShopYard);
        // Each Order event reaches its usual state while the loan is on, yet Distance is forced to
        // 0 in every one of them.
        foreach (var (eventName, state) in new[] { ("SLEEP", "Wait sleep"), ("WAKE", "Wait for work"), ("CALL", "Ferndale wait") })
        {
            GameScene.Order.SendEvent(eventName);
            Assert.Equal(state, GameScene.Order.ActiveStateName);
            Assert.Equal(0f, Distance);
        }

        // Once the key is picked up on the due day, the next SLEEP event reports the real distance
        // again.
        Player.Day = 2;
        Engine.Run(1.1f);
        Player.AimAt(Service.rusckoKey, new Vector3(0, 0.5f, 0.5f));
        Player.Click();
        Player.Aim(GameScene.VanHome, GameScene.ShopYard);
        GameScene.Order.SendEvent("SLEEP");
        Assert.True(Distance > 50f);
    }

    [Fact]
    public void OnTheDueDayTheVanIsRestoredAndTheKeyEndsTheLoan()
    {
        Order();
        // Day 1 is not the due day, so two seconds of play restore nothing.
        Player.Day = 1;
        Engine.Run(2f);
        Assert.Null(GameScene.Van.GetComponent<RusckoRestoration>());

        Player.Day = 2;
        // Each day change is followed by just over a second of play before the result is checked.
        Engine.Run(1.1f);
        Assert.NotNull(GameScene.Van.GetComponent<RusckoRestoration>());
        Assert.True(GameScene.Phone.FsmVariables.GetFsmBool("RepairReady").Value);

        Player.AimAt(Service.rusckoKey, new Vector3(0, 0.5f, 0.5f));
        Assert.Equal("Pick up Ruscko Key", Player.Interaction);
        var key = Service.rusckoKey;
        Player.Use();
        // One frame passes so the service's removal has taken effect before the asserts.
        Engine.Frame();
        Assert.Null(GameObject.Find("RUSCKORESTORATION").GetComponent<FleetariRusckoService>());
        Assert.False(Player.Gui("GUIuse"));
        Assert.Equal("", Player.Interaction);
        Assert.False(GameScene.Phone.FsmVariables.GetFsmBool("RepairReady").Value);
        Assert.False(key.activeSelf);
        Assert.True(GameScene.Van.transform.Find("LOD/Dashboard/Knobs/Ignition").gameObject.activeSelf);
        Assert.True(GameScene.Fleetari.transform.Find("Brochure").gameObject.activeSelf);
    }

    [Fact]
    public void ADueDayPassedWhileFleetariIsAwayCompletesOnHisReturnAlsoAfterALoad()
    {
        Order();
        // The due day 2 and the following day 3 both pass while Fleetari is inactive, and the
        // restoration waits until he is active again.
        GameScene.Fleetari.SetActive(false);
        Player.Day = 2;
        Engine.Run(1.1f);
        Player.Day = 3;
        Engine.Run(1.1f);
        Assert.Null(GameScene.Van.GetComponent<RusckoRestoration>());
        GameScene.Fleetari.SetActive(true);
        Engine.Run(1.1f);
        Assert.NotNull(GameScene.Van.GetComponent<RusckoRestoration>());

        // Order() builds a fresh game, so this second case starts clean. The save is made while
        // the van is overdue, and after the load the restoration comes only with the next day
        // change.
        Order();
        GameScene.Fleetari.SetActive(false);
        Player.Day = 2;
        Engine.Run(1.1f);
        Host.SaveAndLoad();
        Assert.Null(GameScene.Van.GetComponent<RusckoRestoration>());
        Player.Day = 3;
        Engine.Run(1.1f);
        Assert.NotNull(GameScene.Van.GetComponent<RusckoRestoration>());
    }

    [Fact]
    public void AnOpenOrderAndAFinishedRestorationComeBackAtLoad()
    {
        // A save made right after ordering must bring back the order, the lent Ferndale key, the
        // hidden ignition, the poster without its handler, the key on show and the zero distance.
        Order();
        Host.SaveAndLoad();
        Assert.True(Service.fleetariOrdered);
        Assert.Equal(1, FsmVariables.GlobalVariables.FindFsmInt("PlayerKeyFerndale").Value);
        Assert.False(GameScene.Van.transform.Find("LOD/Dashboard/Knobs/Ignition").gameObject.activeSelf);
        Assert.Null(Poster.GetComponent<PosterHandler>());
        Assert.True(Service.rusckoKey.activeSelf);
        Player.Aim(GameScene.VanHome, GameScene.ShopYard);
        GameScene.Order.SendEvent("CALL");
        Assert.Equal(0f, Distance);

        // A save made after the due day must bring back the restored van, the RepairReady flag and
        // the key that can still be picked up.
        Player.Day = 2;
        Engine.Run(1.1f);
        Host.SaveAndLoad();
        Assert.NotNull(GameScene.Van.GetComponent<RusckoRestoration>());
        Assert.True(GameScene.Phone.FsmVariables.GetFsmBool("RepairReady").Value);
        Player.AimAt(Service.rusckoKey, new Vector3(0, 0.5f, 0.5f));
        Assert.Equal("Pick up Ruscko Key", Player.Interaction);
    }
}

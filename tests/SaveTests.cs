/*
 * Starts a restored game from a save with the inspected and front plate flags set, then fits the
 * roof rack, leaves the mattress loose at a fixed spot and clicks the front light. After a save
 * and reload it checks that each change came back and that no file handle to the mod's XML save
 * stays open.
 */
using System.IO;
using TheRusckoRestorationProject;
using UnityEngine;
using Xunit;

public class SaveTests
{
    [Fact]
    public void WhatOnSaveWritesComesBackAtTheNextLoad()
    {
        Host.StartRestored(new SaveData { inspected = true, frontPlateInstalled = true });
        var van = GameScene.Van.GetComponent<RusckoRestoration>();
        // The rack is held at its magnet's own FittingPoint before the click, so the click fits
        // it; it stays fitted after the drop.
        Player.Hold(van.roofRack, van.roofRack.GetComponent<RoofRackMagnet>().FittingPoint.transform.position);
        Player.Click();
        Player.Drop(van.roofRack);
        // Positions are compared as ToString text, which rounds each component, so small float
        // drift through the save does not fail the test.
        var mattressPlace = new Vector3(1560f, 4f, 740f);
        Player.Hold(van.rolledMattress, mattressPlace);
        Player.Drop(van.rolledMattress);
        Player.AimAt(van.frontInteriorLight, new Vector3(0, -0.4f, 0));
        Player.Click(1);

        Host.SaveAndLoad();
        // On Linux each entry in /proc/self/fd links to an open file, so any link ending in the
        // save file's name would mean saving or loading left it open.
        Assert.DoesNotContain(Directory.GetFiles("/proc/self/fd"), fd => new FileInfo(fd).LinkTarget?.EndsWith("TheRusckoRestorationProject.xml") == true);
        van = GameScene.Van.GetComponent<RusckoRestoration>();
        Assert.True(van.roofRack.GetComponent<RoofRackMagnet>().isFitted);
        Assert.Equal("RoofrackPivot", van.roofRack.transform.parent.name);
        Assert.False(van.rolledMattress.GetComponent<MattressMagnet>().isFitted);
        Assert.Equal(mattressPlace.ToString(), van.rolledMattress.transform.position.ToString());
        Assert.Equal(2, van.frontInteriorLight.GetComponent<RusckoInteriorLight>().lightState);
        Assert.Equal(1, van.rearInteriorLight.GetComponent<RusckoInteriorLight>().lightState);
        Assert.True(van.frontRegPlate.activeSelf);
        Assert.False(van.rearRegPlate.activeSelf);
        Assert.Null(GameObject.Find("RUSCKOINSPECTION").GetComponent<LindellInspectionService>());
        Assert.Null(GameObject.Find("RUSCKORESTORATION").GetComponent<FleetariRusckoService>());
    }
}

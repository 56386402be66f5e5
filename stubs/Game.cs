// Stand-in for the game's own classes (global namespace), not the real game: plain fields the mod
// sets, the game's input manager and its sound groups.
using System.Collections.Generic;
using UnityEngine;

public class Drivetrain : MonoBehaviour
{
    public int gear;
    public float rpm;
    public float powerMultiplier = 1f;
    public float shiftTime = 0.5f;
}

public class Wheel : MonoBehaviour
{
    public float bumpRate = 4000f;
    public float reboundRate = 4000f;
    public float gripMaterial = 1f;
    public float maxSteeringAngle = 30f;
}

public class Axle
{
    public Wheel leftWheel;
    public Wheel rightWheel;
}

public class Axles : MonoBehaviour
{
    public Axle frontAxle = new Axle();
    public Axle rearAxle = new Axle();
}

public static class cInput
{
    static readonly Dictionary<string, int> pressed = new Dictionary<string, int>();

    public static bool GetButtonDown(string name) { return pressed.TryGetValue(name, out int frame) && frame == Time.frameCount; }

    /// <summary>The player presses a button; it is down during the next frame only.</summary>
    public static void Press(string name) { pressed[name] = Time.frameCount + 1; }
    internal static void Clear() { pressed.Clear(); }
}

public static class MasterAudio
{
    static readonly Dictionary<string, List<AudioSource>> groups = new Dictionary<string, List<AudioSource>>();

    public static void AddToGroup(string group, AudioSource source)
    {
        if (!groups.ContainsKey(group)) groups[group] = new List<AudioSource>();
        groups[group].Add(source);
    }

    internal static void Clear() { groups.Clear(); }

    public static void StopAllOfSound(string group)
    {
        if (groups.TryGetValue(group, out var sources)) sources.ForEach(s => s.Stop());
    }
}

// A stand-in for the Unity player: builds the scene the editor would hold, then runs typed input
// lines through the engine stand-in's player loop and prints one status line for each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Player
{
    /// <summary>
    /// The body at the origin with CharacterController and Walk, and its child eyes with Camera and
    /// ScreenView.
    /// </summary>
    public static Walk Build()
    {
        Walk walk = new GameObject("Player").AddComponent<Walk>();
        GameObject eyes = new GameObject("eyes");
        eyes.transform.SetParent(walk.transform, false);
        eyes.transform.localPosition = Vector3.up * 1.62f;
        eyes.AddComponent<Camera>();
        eyes.AddComponent<ScreenView>().screenMaterial = new Material(Resources.Load<Shader>("Screen"));
        walk.eyes = eyes.transform;
        return walk;
    }

    /// <summary>Walk's private story, read as an inspector would.</summary>
    public static Story StoryOf(Walk walk)
    {
        return (Story)typeof(Walk).GetField("story", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(walk);
    }

    public static int Shown(params string[] names)
    {
        return Host.Objects.Count(o => o.activeSelf && names.Contains(o.name));
    }

    public static Transform Named(string name)
    {
        return Host.Objects.First(o => o.name == name).transform;
    }

    /// <summary>How far a transform is turned from its parent, in degrees.</summary>
    public static float Angle(Transform t)
    {
        return 2f * MathF.Acos(Mathf.Min(1f, Mathf.Abs(t.localRotation.w))) * Mathf.Rad2Deg;
    }

    static string V(Vector3 v)
    {
        return $"({v.x:F2},{v.y:F2},{v.z:F2})";
    }

    public static string Status(Walk walk, int frame)
    {
        GameMenu menu = walk.GetComponent<GameMenu>();
        Story story = StoryOf(walk);
        Material screen = walk.eyes.GetComponent<ScreenView>().screenMaterial;
        return $"frame {frame} menu {menu.State} reveal {menu.Reveal:F2} cursor {Cursor.lockState} beat {story.state}"
            + $" body {V(walk.transform.position)} eye {V(walk.eyes.position)} forward {V(walk.eyes.forward)} fov {walk.eyes.GetComponent<Camera>().fieldOfView:F1}"
            + $" stamina {menu.stamina:F1} meter {menu.showMeter} won {menu.won} victory {menu.victoryTime:F2}"
            + $" walkers {Shown("Ded Moroz", "Ded Moroz(Clone)")} stains {Shown("Spill(Clone)")} snow {Shown("Snow")} angry {story.followers.angry}"
            + $" swing {Shader.GetGlobalFloat("_Swing"):F2} frost {Shader.GetGlobalFloat("_Frost"):F2} shock {Shader.GetGlobalFloat("_Shock"):F2}"
            + $" lid {Angle(Named("CASE_LID")):F1} vial {Named("MUTAGEN").gameObject.activeSelf} spill {Named("Spill").localScale.x:F2} drawn {Host.Drawn.Count}"
            + $" _Reveal {screen.GetFloat("_Reveal"):F2} _Aspect {screen.GetFloat("_Aspect"):F3}";
    }

    /// <summary>One line: frames, then the keys held and MouseX=, MouseY= axes for those frames.</summary>
    public static int Step(string line)
    {
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        float x = 0f, y = 0f;
        List<KeyCode> keys = new List<KeyCode>();
        foreach (string word in words.Skip(1))
        {
            if (word.StartsWith("MouseX="))
            {
                x = float.Parse(word.Substring(7), CultureInfo.InvariantCulture);
            }
            else if (word.StartsWith("MouseY="))
            {
                y = float.Parse(word.Substring(7), CultureInfo.InvariantCulture);
            }
            else
            {
                keys.Add(Enum.Parse<KeyCode>(word));
            }
        }
        int frames = int.Parse(words[0]);
        Host.Run(frames, x, y, keys.ToArray());
        return frames;
    }

    static void Main()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Walk walk = Build();
        int frame = 0;
        for (string line; (line = Console.ReadLine()) != null;)
        {
            if (line.Trim().Length > 0 && !line.TrimStart().StartsWith("#"))
            {
                frame += Step(line);
                Console.WriteLine(Status(walk, frame));
            }
        }
        Host.Quit();
        Console.WriteLine("quit: OnDisable and OnDestroy ran");
    }
}

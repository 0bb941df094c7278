using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in keeps global state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The scene the start builds, run frame by frame through the stand-in's player loop.</summary>
public abstract class InScene : IDisposable
{
    protected readonly Walk walk = Player.Build();
    protected GameMenu Menu => walk.GetComponent<GameMenu>();
    protected Story Story => Player.StoryOf(walk);
    protected Transform Eye => walk.eyes;
    protected Camera Cam => walk.eyes.GetComponent<Camera>();
    protected Vector3 Body => walk.transform.position;
    protected static int Walkers => Player.Shown("Ded Moroz", "Ded Moroz(Clone)");
    protected static Transform[] ShownWalkers => Host.Objects.Where(o => o.activeSelf && o.name.StartsWith("Ded Moroz")).Select(o => o.transform).ToArray();

    public void Dispose() => Host.Quit();

    protected static void Run(int frames, params KeyCode[] keys) => Host.Run(frames, 0f, 0f, keys);

    /// <summary>Runs frames until done holds and returns how many it took.</summary>
    protected static int Until(Func<bool> done, int most, params KeyCode[] keys)
    {
        for (int n = 1; n <= most; n++)
        {
            Run(1, keys);
            if (done())
            {
                return n;
            }
        }
        throw new Xunit.Sdk.XunitException("not reached in " + most + " frames");
    }

    protected int Until(Story.Beat beat, int most, params KeyCode[] keys) => Until(() => Story.state == beat, most, keys);

    protected void ToFind()
    {
        Run(1);
        Run(1, KeyCode.Space);
        Until(Story.Beat.Find, 420);
    }

    protected void ToChanged()
    {
        ToFind();
        Run(1, KeyCode.E);
        Until(Story.Beat.Take, 170);
        Run(1, KeyCode.E);
        Until(Story.Beat.Carry, 120);
        Run(14);
        Run(1, KeyCode.W);
        Until(Story.Beat.Changed, 270);
    }

    /// <summary>Turns and walks, as a player would, until the nearest walker stands 2 m ahead.</summary>
    protected void Approach()
    {
        for (int n = 0; n < 900; n++)
        {
            Transform target = ShownWalkers.OrderBy(t => Vector3.Distance(t.position, Body)).First();
            Vector3 to = target.position - Body, facing = walk.transform.forward;
            float turn = Mathf.DeltaAngle(Mathf.Atan2(facing.x, facing.z) * Mathf.Rad2Deg, Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg);
            bool near = new Vector2(to.x, to.z).magnitude < 2f;
            if (near && Mathf.Abs(turn) < 3f)
            {
                return;
            }
            Host.Run(1, turn / walk.sensitivity, 0f, near ? new KeyCode[0] : new[] { KeyCode.W });
        }
        throw new Xunit.Sdk.XunitException("no walker reached");
    }
}

using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public sealed class JobTests : InScene
{
    const KeyCode E = KeyCode.E, W = KeyCode.W, Shift = KeyCode.LeftShift;

    [Fact]
    public void StartBuildsTheSceneInTheMenu()
    {
        // One frame with no input, so the checks see the scene before any key is pressed.
        Run(1);
        Assert.Equal(GameMenu.Mode.Menu, Menu.State);
        Assert.Equal(60, Application.targetFrameRate);
        Assert.Equal((CursorLockMode.None, true), (Cursor.lockState, Cursor.visible));
        // None of the spawned objects are shown yet, although the next line proves their pools
        // exist: 8 walkers counting the original, 8 spill clones and 10 snowballs.
        Assert.Equal(0, Walkers + Player.Shown("Spill(Clone)") + Player.Shown("Snow"));
        Assert.Equal((8, 8, 10), (Host.Objects.Count(o => o.name.StartsWith("Ded Moroz")), Host.Objects.Count(o => o.name == "Spill(Clone)"), Host.Objects.Count(o => o.name == "Snow")));
        Assert.Equal(15, Player.Named("Spill").childCount);
        Assert.True(Player.Named("MUTAGEN").gameObject.activeSelf);
        Assert.Equal(new Vector3(0f, .12f, 0f), Eye.localPosition);
        Assert.Equal(Quaternion.Euler(-6f, -23f, 78f), Eye.localRotation);
        Assert.Equal((1, 75), (Graphics.Blits[0].pass, Menu.Caption.width));
        Assert.Empty(Host.Drawn);
    }

    [Fact]
    public void MenuCyclesThroughOpeningPlayAndClosing()
    {
        // A bare menu on its own object, ticked directly with a fixed 1/60 s step and no player
        // loop.
        GameMenu menu = new GameObject("menu").AddComponent<GameMenu>();
        // Ticks with the given inputs until the menu reaches the mode, capped at 200 ticks, and
        // returns how many ticks it took.
        int Ticks(bool space, bool escape, GameMenu.Mode until)
        {
            int n = 0;
            for (; menu.State != until && n < 200; n++)
            {
                menu.Tick(1f / 60f, space, escape);
            }
            return n;
        }
        // In Menu mode Tick returns false even with Escape held; at 128 it returns true once
        // Playing.
        Assert.False(menu.Tick(1f / 60f, false, true));
        Assert.Equal(1, Ticks(true, false, GameMenu.Mode.Opening));
        // The opening lasts 57 or 58 ticks, just under one second at 60 ticks per second, and
        // leaves Reveal at exactly 1.
        Assert.InRange(Ticks(false, false, GameMenu.Mode.Playing), 57, 58);
        Assert.Equal(1f, menu.Reveal);
        // Escape held for 74 ticks is one short of closing; the release at 128 resets the hold, so
        // the next hold needs the full 75 or 76 ticks again.
        for (int n = 0; n < 74; n++)
        {
            menu.Tick(1f / 60f, false, true);
        }
        Assert.True(menu.Tick(1f / 60f, false, false));
        Assert.InRange(Ticks(false, true, GameMenu.Mode.Closing), 75, 76);
        // Closing lasts 39 or 40 ticks and takes Reveal back to 0.
        Assert.InRange(Ticks(false, false, GameMenu.Mode.Menu), 39, 40);
        Assert.Equal(0f, menu.Reveal);
    }

    [Fact]
    public void HoldingEscapeClosesTheRoundBackToWake()
    {
        ToFind();
        // Walking first means the reset checked below actually has to move the body back to z 0.
        Run(60, W);
        Assert.InRange(Until(() => Menu.State == GameMenu.Mode.Closing, 80, KeyCode.Escape), 75, 76);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Until(() => Menu.State == GameMenu.Mode.Menu, 40);
        // Closing mid-round puts the story back to Wake, the body at z 0 and the eye at its 0.12
        // lying height.
        Assert.Equal((Story.Beat.Wake, 0f, .12f), (Story.state, Body.z, Eye.localPosition.y));
    }

    [Fact]
    public void EscapeTapFreesTheCursorAndAClickRelocksWithoutStriking()
    {
        ToChanged();
        Run(1, KeyCode.Escape);
        // A single Escape press frees the cursor but leaves the round Playing.
        Assert.Equal((GameMenu.Mode.Playing, CursorLockMode.None), (Menu.State, Cursor.lockState));
        int walkers = Walkers;
        Run(60, W);
        // While the cursor is free, W moves nothing and no new walkers appear.
        Assert.Equal((0f, walkers), (Body.z, Walkers));
        Run(1, KeyCode.Mouse0);
        Run(30);
        // The click that relocks the cursor costs no stamina, so it does not count as a strike.
        Assert.Equal((CursorLockMode.Locked, 100f), (Cursor.lockState, Menu.stamina));
        Run(1, KeyCode.F12);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        // A frame without F12 is needed so the second F12 is a fresh press that locks again.
        Run(1);
        Run(1, KeyCode.F12);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void WakeStandsUpForFiveSecondsWhileInputWaits()
    {
        Run(1);
        Run(1, KeyCode.Space);
        Until(() => Menu.State == GameMenu.Mode.Playing, 60);
        // For 340 frames after Playing, mouse motion and W are ignored while the wake beat plays.
        Host.Run(340, 5f, 5f, W);
        Assert.Equal((0f, 0f), (Body.x, Body.z));
        // Find arrives 347 to 350 frames after Playing, with the eye at standing height 1.62,
        // pitched 45 degrees down and without roll.
        Assert.InRange(340 + Until(Story.Beat.Find, 20), 347, 350);
        Assert.Equal(1.62f, Eye.localPosition.y, 4);
        Assert.Equal(-Mathf.Sin(45f * Mathf.Deg2Rad), Eye.forward.y, 4);
        Assert.Equal(0f, Eye.TransformDirection(new Vector3(1f, 0f, 0f)).y, 4);
    }

    [Fact]
    public void CaseOpensOnlyNearAndFacingIt()
    {
        ToFind();
        // A 90 degree turn before pressing E, so the case is no longer faced.
        Host.Run(1, 90f, 0f);
        Run(1, E);
        Host.Run(1, 90f, 0f);
        Run(30, KeyCode.S);
        // After a second turn and 30 frames of S, E still leaves the story in Find; 30 frames of W
        // then bring the player back into reach.
        Run(1, E);
        Assert.Equal(Story.Beat.Find, Story.state);
        Run(30, W);
        Run(1, E);
        Assert.Equal(Story.Beat.Open, Story.state);
        // Opening takes 164 to 166 frames and leaves both latches at 100 degrees, the lid at 109
        // degrees and the body raised 3 mm.
        Assert.InRange(Until(Story.Beat.Take, 200), 164, 166);
        Assert.Equal(100f, Player.Angle(Player.Named("LATCH_1")), 1);
        Assert.Equal(100f, Player.Angle(Player.Named("LATCH_2")), 1);
        Assert.Equal(109f, Player.Angle(Player.Named("CASE_LID")), 1);
        Assert.Equal(Vector3.up * .003f, Body);
        Assert.Equal(.633f, Eye.position.y, 2);
        Assert.Equal(.70f, Eye.position.z, 2);
    }

    [Fact]
    public void VialIsLiftedCarriedAndSpiltIntoChanged()
    {
        ToFind();
        Run(1, E);
        Until(Story.Beat.Take, 170);
        Run(1, E);
        // Taking the vial detaches it from its parent at once.
        Assert.Null(Player.Named("MUTAGEN").parent);
        Assert.InRange(Until(Story.Beat.Carry, 120), 113, 115);
        // Thirteen frames of W keep the carry going; the fourteenth starts the slip.
        Run(13, W);
        Assert.Equal(Story.Beat.Carry, Story.state);
        Run(1, W);
        Assert.Equal(Story.Beat.Slip, Story.state);
        int frame = 0, hidden = 0, walker = 0;
        float fov = 0f;
        // Steps the slip one frame at a time for at most 300 frames, keeping the first frame the
        // vial hides, the first frame a walker shows and the widest field of view.
        while (Story.state == Story.Beat.Slip && frame < 300)
        {
            Run(1);
            frame++;
            // The x == 0 && cond ? frame : x pattern records only the first frame the condition
            // holds.
            hidden = hidden == 0 && !Player.Named("MUTAGEN").gameObject.activeSelf ? frame : hidden;
            walker = walker == 0 && Walkers > 0 ? frame : walker;
            fov = Mathf.Max(fov, Cam.fieldOfView);
        }
        Assert.Equal((50, 72.56f), (hidden, MathF.Round(fov, 2)));
        Assert.InRange(walker, 147, 148);
        Assert.InRange(frame, 257, 258);
        // The slip ends with standing eye height, the spill at full scale, the meter shown and the
        // view pitched 14 degrees down.
        Assert.Equal((1.62f, 1f, true), (Eye.localPosition.y, Player.Named("Spill").localScale.x, Menu.showMeter));
        Assert.Equal(-Mathf.Sin(14f * Mathf.Deg2Rad), Eye.forward.y, 3);
    }

    [Fact]
    public void FreePlayLooksWalksAndKeepsInsideTheSquare()
    {
        ToFind();
        // A mouse step of -100 stops the pitch at 82 degrees down.
        Host.Run(1, 0f, -100f);
        Assert.Equal(-Mathf.Sin(82f * Mathf.Deg2Rad), Eye.forward.y, 3);
        Host.Run(1, 45f, 41f);
        // A yaw of 45 plus 41 of pitch back leaves the eye level and looking along +x.
        Assert.Equal(1f, Eye.forward.x, 3);
        Run(60, W);
        // Walking speed is 2.1 m/s, so 60 frames cover 2.1 m.
        Assert.Equal(2.1f, Body.x, 2);
        Run(60, W, KeyCode.A);
        // W with A for 60 frames still covers 2.1 m, so diagonal moves are not faster.
        Assert.Equal(2.1f, Vector3.Distance(Body, new Vector3(2.1f, 0f, 0f)), 1);
        Run(1, KeyCode.Mouse0);
        // Before Changed a click costs no stamina and starts no swing.
        Assert.Equal((100f, 0f), (Menu.stamina, Shader.GetGlobalFloat("_Swing")));
        walk.transform.position = new Vector3(0f, 0f, 239.9f);
        Run(60, KeyCode.A);
        // From z 239.9, strafing stops exactly at 240, the edge of the square.
        Assert.Equal(240f, Body.z);
    }

    [Fact]
    public void SprintDrainsUntilTiredAndRefillsAfterRest()
    {
        ToFind();
        Run(30, W, Shift);
        // Half a second of sprint drains 8.5 stamina, 17 per second, and widens the view to 72.
        Assert.Equal((91.5f, 72f), (MathF.Round(Menu.stamina, 1), Cam.fieldOfView));
        // Sprinting covers more than 1.5 times the walking distance of 1.575 m in 30 frames.
        Assert.True(Body.z > 30 * 2.1f / 60f * 1.5f);
        Until(() => Menu.stamina == 0f, 340, W, Shift);
        // Once empty, stamina stays at 0 for 55 to 57 frames while sprint is still held.
        Assert.InRange(Until(() => Menu.stamina > 0f, 80, W, Shift), 55, 57);
        float most = 0f;
        for (int n = 0; n < 70; n++)
        {
            Run(1, W, Shift);
            most = Mathf.Max(most, Menu.stamina);
        }
        // With sprint held, stamina refills to 22 to 22.5 and then falls again, so sprint resumes
        // before it is full.
        Assert.InRange(most, 22f, 22.5f);
        Assert.True(Menu.stamina < most);
    }

    [Fact]
    public void AimNarrowsTheViewAndSlowsMovesAndTurns()
    {
        ToFind();
        Run(30, KeyCode.Mouse1);
        Assert.Equal(47f, Cam.fieldOfView);
        Run(60, W, KeyCode.Mouse1);
        // Aiming slows walking to 74 percent: 60 frames cover 2.1 × 0.74 = 1.554 m.
        Assert.Equal(2.1f * .74f, Body.z, 2);
        Host.Run(1, 10f, 0f, KeyCode.Mouse1);
        // While aiming, a mouse step of 10 turns the body by 13.6 degrees.
        Assert.Equal(Mathf.Sin(13.6f * Mathf.Deg2Rad), walk.transform.forward.x, 3);
    }

    [Fact]
    public void StrikeCostsStaminaAndFellsTheWalkerInFront()
    {
        ToChanged();
        Approach();
        Run(1, KeyCode.Mouse0);
        // A strike takes stamina from 100 to 50.
        Assert.Equal(50f, Menu.stamina);
        // Drawn rect 4 is the meter, 96 wide at full stamina; on the strike frame it is still
        // shrinking toward 48.
        Assert.InRange(Host.Drawn[4].position.width, 90f, 93f);
        int hit = Until(() => Player.Shown("Spill(Clone)") == 1, 20);
        // The struck walker's spill shows 10 frames after the click, and the crowd turns angry.
        Assert.Equal((10, true), (hit, Story.followers.angry));
        Assert.InRange(Shader.GetGlobalFloat("_Swing"), .4f, .5f);
        Run(10);
        Assert.Equal(1f, Shader.GetGlobalFloat("_Swing"));
        Assert.Equal(48f, Host.Drawn[4].position.width);
        Run(11);
        Assert.Equal(0f, Shader.GetGlobalFloat("_Swing"));
        // Six sprint frames take about 1.7 from the 50 left, so stamina falls below what a strike
        // cost.
        Run(6, W, Shift);
        float left = Menu.stamina;
        Run(1, KeyCode.Mouse0);
        // With that little stamina a click neither spends stamina nor starts a swing.
        Assert.Equal(left, Menu.stamina);
        Assert.Equal(0f, Shader.GetGlobalFloat("_Swing"));
    }

    [Fact]
    public void AngryCrowdSnowballsFrostAndLoseTheRound()
    {
        ToChanged();
        Approach();
        Run(1, KeyCode.Mouse0);
        int rises = 0, snow = 0;
        float frost = 0f;
        // Stands still after the strike until the round leaves Playing, capped at 900 frames,
        // counting each rise of _Frost.
        while (Menu.State == GameMenu.Mode.Playing && snow < 900)
        {
            Vector3 from = Body;
            // Walks only while frost holds at exactly 1 after the first rise, to measure the
            // slowed step.
            Run(1, rises == 1 && frost == 1f ? new[] { W } : new KeyCode[0]);
            float now = Shader.GetGlobalFloat("_Frost");
            if (rises == 1 && frost == 1f)
            {
                // A frost of f scales the step by 1 - 0.36f; at f = 1 a frame covers 2.1 / 60 ×
                // 0.64 = 0.0224 m.
                Assert.Equal(2.1f / 60f * (1f - .36f * now), Vector3.Distance(Body, from), 4);
            }
            rises += now > frost ? 1 : 0;
            frost = now;
            snow++;
            // At most 10 snowballs are ever shown, the size of their pool.
            Assert.InRange(Player.Shown("Snow"), 0, 10);
        }
        // The fourth rise of frost ends the round: Closing, a free cursor and the story back at
        // Wake.
        Assert.Equal((4, GameMenu.Mode.Closing, CursorLockMode.None, Story.Beat.Wake), (rises, Menu.State, Cursor.lockState, Story.state));
    }

    [Fact]
    public void CrowdGathersEvery072sAndAStrikeTakesOnlyTheBestPlacedWalker()
    {
        ToChanged();
        Until(() => Walkers == 2, 60);
        // Walkers join every 0.72 s, about 43.2 frames, so six more after the second take 6 × 43.2
        // ≈ 259 frames.
        Assert.InRange(Until(() => Walkers == 8, 300), 259, 260);
        Run(60);
        // Eight is the cap: 60 more frames add none.
        Assert.Equal(8, Walkers);
        Transform first = Player.Named("Ded Moroz"), aim = new GameObject("aim").transform;
        Vector3 ahead = first.forward;
        aim.SetPositionAndRotation(first.position + Vector3.up * .53f + ahead * 2.4f, Quaternion.LookRotation(-ahead));
        // An aim 2.4 m in front of the first walker is too far to hit.
        Assert.False(Story.followers.Strike(aim));
        aim.SetPositionAndRotation(first.position + Vector3.up * .53f + ahead, Quaternion.LookRotation(Quaternion.Euler(0f, 31f, 0f) * -ahead));
        // At 1 m but turned 31 degrees from the walker the strike still misses; facing it straight
        // on hits.
        Assert.False(Story.followers.Strike(aim));
        aim.rotation = Quaternion.LookRotation(-ahead);
        Assert.True(Story.followers.Strike(aim) && Story.followers.angry);
        Run(120);
        Transform[] crowd = ShownWalkers.Where(t => t != first).ToArray();
        // The crowd ticks its walkers in the reverse of the scene's order, so the nearer one is met first.
        var pair = crowd.SelectMany((f, i) => crowd.Skip(i + 1).Select(n => (near: n, far: f))).OrderBy(p => Vector3.Distance(p.near.position, p.far.position)).First();
        // Horizontal direction from the far walker of the closest pair to the near one.
        Vector3 back = pair.near.position - pair.far.position;
        back = new Vector3(back.x, 0f, back.z).normalized;
        // Aims from 0.3 m beyond the near walker back toward both, so the far one is within 0.3 to
        // 2.3 m and also a candidate.
        aim.SetPositionAndRotation(pair.near.position + Vector3.up * .53f + back * .3f, Quaternion.LookRotation(-back));
        Assert.InRange(Vector3.Distance(pair.far.position, aim.position), .3f, 2.3f);
        Assert.True(Story.followers.Strike(aim));
        // Only one of the two is felled: the second spill shows up at the near walker.
        Assert.Equal(2, Player.Shown("Spill(Clone)"));
        Assert.Contains(Host.Objects, o => o.activeSelf && o.name == "Spill(Clone)" && Vector3.Distance(o.transform.position, pair.near.position) < .4f);
    }

    [Fact]
    public void DefeatingAllEightWinsAndShowsTheCaptionFromAbove()
    {
        ToChanged();
        Until(() => Walkers == 8, 400);
        Transform aim = new GameObject("aim").transform;
        // Up to four passes strike every shown walker from 1 m in front until the crowd reports
        // Won.
        for (int pass = 0; pass < 4 && !Story.followers.Won; pass++)
        {
            foreach (Transform walker in ShownWalkers)
            {
                aim.position = walker.position + Vector3.up * .53f + walker.forward;
                aim.rotation = Quaternion.LookRotation(-walker.forward);
                Story.followers.Strike(aim);
            }
        }
        Run(1);
        // Winning hides the meter, sets the view to 68 and lifts the eye to 6.2 m, looking
        // straight down.
        Assert.Equal((true, false, 68f), (Menu.won, Menu.showMeter, Cam.fieldOfView));
        Assert.Equal(new Vector3(0f, 6.2f, 0f), Eye.localPosition);
        Assert.Equal(-1f, Eye.forward.y, 4);
        Transform stain = Player.Named("Spill(Clone)");
        float spread = stain.localScale.x;
        Run(178);
        // For 178 frames two rects are drawn while the stain keeps spreading; two frames later
        // nothing is drawn.
        Assert.Equal(2, Host.Drawn.Count);
        Assert.True(stain.localScale.x > spread);
        Run(2);
        Assert.Empty(Host.Drawn);
        // The round closes 359 to 361 frames after the win, then returns to Wake.
        Assert.InRange(180 + Until(() => Menu.State == GameMenu.Mode.Closing, 200), 359, 361);
        Assert.Equal((CursorLockMode.None, Story.Beat.Wake), (Cursor.lockState, Story.state));
    }

    [Fact]
    public void MeterShowsOnlyInFreeBeats()
    {
        ToFind();
        Assert.Equal(5, Host.Drawn.Count);
        // During Find five rects are drawn; rect 1 is 47 × 3 wide and the meter is 96 wide.
        Assert.Equal((47f * 3f, 96f), (Host.Drawn[1].position.width, Host.Drawn[4].position.width));
        Run(1, E);
        // Opening the case with E hides every rect.
        Assert.Empty(Host.Drawn);
    }

    [Fact]
    public void ScreenDrawsThroughASquareRetroFrame()
    {
        Run(1);
        var blits = Graphics.Blits;
        Assert.Equal(1f, Cam.aspect);
        // Three blits chain: pass 1 into a 640 wide target, then into a 320 wide point-filtered
        // one, then pass 0 to the screen.
        Assert.Equal((3, 1, 640), (blits.Count, blits[0].pass, blits[0].dest.width));
        Assert.Equal((320, FilterMode.Point), (blits[1].dest.width, blits[1].dest.filterMode));
        Assert.Same(blits[0].dest, blits[1].source);
        Assert.Same(blits[1].dest, blits[2].source);
        Assert.Equal(0, blits[2].pass);
        // The screen material gets the 1920 / 1080 screen aspect, while the camera renders square.
        Assert.Equal(1920f / 1080f, Eye.GetComponent<ScreenView>().screenMaterial.GetFloat("_Aspect"));
        // No temporary render textures are left taken after the frame.
        Assert.Equal(0, RenderTexture.Taken);
        Material retro = blits[1].material;
        Eye.GetComponent<ScreenView>().resolution = 5000;
        Run(1, KeyCode.Space);
        Run(60);
        // A resolution of 5000 is held at 1024, the chain drops to two blits and the same retro
        // material is reused.
        Assert.Equal((2, 1024), (blits.Count, blits[0].dest.width));
        Assert.Same(retro, blits[0].material);
        Host.Quit();
        // Quitting destroys the retro material, so its Unity bool test is false.
        Assert.False(retro);
    }

    [Fact]
    public void WithoutTheRetroShaderTheFrameIsCopiedStraight()
    {
        string path = Path.Combine(AppContext.BaseDirectory, "Resources", "RetroScreen.shader");
        // Moving the shader file aside makes it unavailable, so the frame is copied with a single
        // blit and no material.
        File.Move(path, path + ".off");
        try
        {
            Run(1);
            Assert.Single(Graphics.Blits);
            Assert.Null(Graphics.Blits[0].material);
        }
        finally
        {
            // The finally block puts the file back so later tests find the shader.
            File.Move(path + ".off", path);
        }
    }

    [Fact]
    public void WardReadsOnePartPerChildAndSharesMaterialsByGreyAndKind()
    {
        // Builds a model in memory: a part count, then for each part a grey, a vertex count, an
        // index count, xyz floats and int indices.
        MemoryStream data = new MemoryStream();
        using (BinaryWriter model = new BinaryWriter(data, System.Text.Encoding.UTF8, true))
        {
            model.Write(2);
            for (int part = 0; part < 2; part++)
            {
                model.Write(.5f);
                model.Write(3);
                model.Write(3);
                Array.ForEach(new float[] { 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f }, model.Write);
                Array.ForEach(new[] { 0, 2, 1 }, model.Write);
            }
            // A second part count of 0, read by the Empty call below.
            model.Write(0);
        }
        data.Position = 0;
        Ward ward = new Ward();
        BinaryReader reader = new BinaryReader(data);
        Transform read = ward.Read(reader, "M", null, Vector3.one);
        Assert.Equal((2, "M_1", Vector3.one), (read.childCount, read.GetChild(1).name, read.position));
        Mesh mesh = read.GetChild(1).GetComponent<MeshFilter>().sharedMesh;
        // Vertices and indices keep their file order: vertex 1 is (1, 0, 0) and index 1 is 2.
        Assert.Equal((new Vector3(1f, 0f, 0f), 2), (mesh.vertices[1], mesh.triangles[1]));
        Material grey = read.GetChild(0).GetComponent<Renderer>().sharedMaterial;
        // Parts with the same grey and kind share a single material.
        Assert.Same(grey, read.GetChild(1).GetComponent<Renderer>().sharedMaterial);
        Assert.Equal((.5f, 0f), (grey.color.g, grey.GetFloat("_Kind")));
        Assert.Equal(0, ward.Read(reader, "Empty", read, Vector3.zero).childCount);
        // Part with default arguments leaves the collider disabled, while kind 2 with true leaves
        // it enabled.
        Transform loose = ward.Part(null, "Loose", Vector3.zero, Vector3.one, .5f), solid = ward.Part(null, "Solid", Vector3.zero, Vector3.one, .5f, 2, true);
        Assert.Equal((false, true), (loose.GetComponent<Collider>().enabled, solid.GetComponent<Collider>().enabled));
        // The material cache is shared between Read and Part, so the loose part reuses the grey
        // 0.5 material of kind 0.
        Assert.Same(grey, loose.GetComponent<Renderer>().sharedMaterial);
        Assert.Equal(2f, solid.GetComponent<Renderer>().sharedMaterial.GetFloat("_Kind"));
    }
}

/*
 * Runs a first-person scene in which Walk owns the player body and, each frame, steps the menu,
 * checks the round, handles the cursor and ticks Story before any free movement. Story plays the
 * scripted beats by posing the eye camera directly, using a case, lid, latches and vial that Ward
 * builds from a binary resource. Walk reads Story.state and Story.Free to decide when mouse look,
 * movement, stamina and strikes apply. Both classes write the shader globals _Swing, _Frost and
 * _Shock. ScreenView then draws each camera frame into a small square texture through a retro
 * material and scales it to the screen.
 */
using UnityEngine;

[RequireComponent(typeof(CharacterController))]
public class Walk : MonoBehaviour
{
    public float speed = 2.1f, sensitivity = 2f;
    /// <summary>
    /// Must be a child of this object and carry a Camera and a ScreenView: Start reads both from
    /// it, and Story treats its parent as the player body.
    /// </summary>
    public Transform eyes;
    CharacterController motor;
    /// <summary>
    /// pitch starts at 45, the pitch the Wake beat ends on; weight fades the head bob in and out,
    /// phase drives it, and stamina ranges from 0 to 100.
    /// </summary>
    float pitch = 45f, phase, weight, stamina = 100f;
    GameMenu menu;
    Story story;
    Camera cam;
    /// <summary>
    /// rest is the delay before stamina refills; run and zoom are 0 to 1 blends for sprinting and
    /// aiming; swing counts a strike down from 0.52 seconds.
    /// </summary>
    float rest, run, zoom, swing;
    /// <summary>
    /// Set when stamina reaches zero; it blocks sprinting until stamina is back to 22.
    /// </summary>
    bool tired;

    void Start()
    {
        Resolution r = Screen.currentResolution;
        Screen.SetResolution(r.width, r.height, FullScreenMode.FullScreenWindow);
        menu = gameObject.AddComponent<GameMenu>();
        eyes.GetComponent<ScreenView>().menu = menu;
        cam = eyes.GetComponent<Camera>();
        motor = GetComponent<CharacterController>();
        Application.targetFrameRate = 60;
        // Home writes to both menu and motor, so it has to run after they are assigned.
        Home();
        story = new Story(eyes);
        Lock(false);
    }

    void Home()
    {
        // An enabled CharacterController overrides direct transform writes, so it is switched off
        // around the teleport.
        motor.enabled = false;
        transform.SetPositionAndRotation(Vector3.up * 0.003f, Quaternion.identity);
        motor.enabled = true;
        // Clears every movement, stamina and strike value, along with the shader globals driven
        // from them, so a new round starts from rest.
        phase = weight = run = zoom = rest = swing = 0;
        pitch = 45f;
        stamina = 100f;
        tired = false;
        menu.stamina = 100f;
        menu.showMeter = false;
        Shader.SetGlobalFloat("_Swing", 0f);
        Shader.SetGlobalFloat("_Frost", 0f);
    }

    void Lock(bool active)
    {
        Cursor.lockState = active ? CursorLockMode.Locked : CursorLockMode.None;
        Cursor.visible = !active;
    }

    /// <summary>
    /// Ends a round by closing it in the menu, freeing the cursor and returning both the body and
    /// the story to the Wake beat.
    /// </summary>
    void Finish()
    {
        menu.CloseRound();
        Lock(false);
        Home();
        story.Reset();
    }

    /// <summary>
    /// Returns true while the round is lost or won, which tells Update to skip normal control; a
    /// loss finishes at once.
    /// </summary>
    public bool CheckRound(float dt)
    {
        Followers round = story.followers;
        if (round.Lost)
        {
            Finish();
            return true;
        }
        if (!round.Won)
        {
            return false;
        }
        // menu.won doubles as a one-shot flag, so the overhead camera is set up only on the first
        // winning frame.
        if (!menu.won)
        {
            menu.won = true;
            menu.showMeter = false;
            menu.victoryTime = 0f;
            Shader.SetGlobalFloat("_Frost", 0f);
            Shader.SetGlobalFloat("_Swing", 0f);
            // Lifts the eye 6.2 above the body, pitched 90 degrees to look straight down;
            // followers keep ticking for six seconds before Finish.
            eyes.localPosition = Vector3.up * 6.2f;
            eyes.localRotation = Quaternion.Euler(90f, 0f, 0f);
            cam.fieldOfView = 68f;
        }
        menu.victoryTime += dt;
        round.Tick(transform.position, dt);
        if (menu.victoryTime >= 6f)
        {
            Finish();
        }
        return true;
    }

    /// <summary>
    /// Runs the stamina economy, the strike timer and the aim and sprint camera blends, once per
    /// free frame.
    /// </summary>
    public void Actions(float dt, bool moving, bool sprint, bool focus, bool attack)
    {
        rest = Mathf.Max(0f, rest - dt);
        // Uses stamina from before this frame's drain or refill.
        if (tired && stamina >= 22f)
        {
            tired = false;
        }
        // A strike needs the Changed beat, no strike in progress and at least 50 stamina; it costs
        // 50 and pauses refilling for 1.25 s.
        if (attack && story.state == Story.Beat.Changed && swing <= 0f && stamina >= 50f)
        {
            stamina -= 50f;
            rest = 1.25f;
            swing = 0.52f;
        }
        if (swing > 0f)
        {
            float before = swing;
            swing = Mathf.Max(0f, swing - dt);
            // The hit fires only on the frame swing crosses 0.34, which is 0.18 s into the strike,
            // so each strike lands exactly once.
            if (before > 0.34f && swing <= 0.34f)
            {
                story.followers.Strike(eyes);
            }
        }
        bool running = moving && sprint && !focus && !tired && stamina > 0f && swing <= 0f;
        if (running)
        {
            // Sprinting drains 17 per second, so full stamina lasts about 5.9 s; refilling at 23
            // per second starts only 0.92 s after sprinting stops.
            stamina = Mathf.Max(0f, stamina - dt * 17f);
            rest = 0.92f;
        }
        else if (rest <= 0f)
        {
            stamina = Mathf.Min(100f, stamina + dt * 23f);
        }
        if (stamina <= 0f)
        {
            tired = true;
        }
        run = Mathf.MoveTowards(run, running ? 1f : 0f, dt * 4f);
        zoom = Mathf.MoveTowards(zoom, focus ? 1f : 0f, dt * 5f);
        // Sprint widens the view from 68 to 72, and aiming pulls it toward 47 along a smoothstep;
        // for example, half zoom with no sprint gives 57.5.
        cam.fieldOfView = Mathf.Lerp(68f + run * 4f, 47f, Mathf.SmoothStep(0f, 1f, zoom));
        menu.stamina = stamina;
        // Zero for the first 0.03 s of a strike, then rises to 1 at swing 0.17 and holds there
        // until the strike ends.
        Shader.SetGlobalFloat("_Swing", swing > 0f ? Mathf.Clamp01((0.49f - swing) / 0.32f) : 0f);
        Shader.SetGlobalFloat("_Frost", story.followers.frost);
    }

    void Update()
    {
        // Captured before menu.Tick, which returns whether play is active after this frame, so a
        // change in play state can be detected.
        bool was = menu.State == GameMenu.Mode.Playing;
        bool now = menu.Tick(Time.unscaledDeltaTime, Input.GetKeyDown(KeyCode.Space), Input.GetKey(KeyCode.Escape));
        if (now != was)
        {
            Lock(now);
        }
        if (!now)
        {
            // Leaving play resets the victory state, the body and the story, so the next round
            // starts at Wake.
            if (was)
            {
                menu.won = false;
                menu.victoryTime = 0f;
                Home();
                story.Reset();
            }
            return;
        }
        if (CheckRound(Time.deltaTime))
        {
            return;
        }
        // Escape only frees the cursor; the frame skips all control.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Lock(false);
            return;
        }
        if (Input.GetKeyDown(KeyCode.F12))
        {
            Lock(Cursor.lockState != CursorLockMode.Locked);
            return;
        }
        // While the cursor is free nothing moves; a left click relocks it, and because the frame
        // returns here, that click is never taken as a strike.
        if (Cursor.lockState != CursorLockMode.Locked)
        {
            if (Input.GetMouseButtonDown(0) && !Input.GetKey(KeyCode.Escape))
            {
                Lock(true);
            }
            return;
        }

        Vector3 move = new Vector3(Input.GetAxisRaw("Horizontal"), 0f, Input.GetAxisRaw("Vertical"));
        Story.Beat beat = story.state;
        // During scripted beats Story poses the eye itself; E and any movement key are passed in
        // as triggers.
        story.Tick(Time.deltaTime, Input.GetKeyDown(KeyCode.E), move.sqrMagnitude > 0.01f);
        // On the change from Open to Take, Home resets the body, and the eye's world pose from the
        // Open glide is restored afterwards so the view does not jump.
        if (beat == Story.Beat.Open && story.state == Story.Beat.Take)
        {
            Vector3 home = eyes.position;
            Quaternion angle = eyes.rotation;
            Home();
            eyes.SetPositionAndRotation(home, angle);
        }
        // Slip ends with the camera at pitch 14, so pitch is matched here and mouse look carries
        // on without a snap.
        if (beat == Story.Beat.Slip && story.Free)
        {
            pitch = 14f;
        }
        // Checked again because Story.Tick can tick the followers.
        if (story.followers.Lost)
        {
            Finish();
            return;
        }
        menu.showMeter = story.Free;
        if (!story.Free)
        {
            return;
        }
        bool sprint = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        Actions(Time.deltaTime, move.sqrMagnitude > 0.01f, sprint, Input.GetMouseButton(1), Input.GetMouseButtonDown(0));

        // Aiming cuts the turn rate by up to 32 percent.
        float turn = sensitivity * (1f - 0.32f * zoom);
        transform.Rotate(0, Input.GetAxisRaw("Mouse X") * turn, 0);
        pitch = Mathf.Clamp(pitch - Input.GetAxisRaw("Mouse Y") * turn, -82f, 82f);
        // Zero at both ends of a strike and 1 at its midpoint, dipping pitch by 2.6 degrees and
        // rolling by -4; sprinting adds a 1.3 degree roll in step with the bob.
        float hold = Mathf.Sin(Mathf.PI * swing / 0.52f);
        eyes.localRotation = Quaternion.Euler(pitch + 2.6f * hold, 0f, -4f * hold + 1.3f * run * Mathf.Sin(phase));

        // Raw axes make diagonals 1.41 long, so they are clamped to 1. Speed runs from 2.1 up to
        // 4.65 when sprinting, frost slows it by up to 36 percent and aiming by up to 26; a full
        // sprint at frost 1 gives 2.98.
        Vector3 target = transform.TransformDirection(Vector3.ClampMagnitude(move, 1f))
            * Mathf.Lerp(speed, 4.65f, run) * (1f - 0.36f * story.followers.frost) * (1f - 0.26f * zoom);
        Vector3 after = transform.position + target * Time.deltaTime;
        // Keeps the body inside a 480 by 480 square; the steady 2 per second downward push holds
        // the controller against the ground.
        float edge = 240f;
        after.x = Mathf.Clamp(after.x, -edge, edge);
        after.z = Mathf.Clamp(after.z, -edge, edge);
        motor.Move(after - transform.position + Vector3.down * 2f * Time.deltaTime);

        // The bob fades in over 1/6 s; phase advances at 5.3 radians per second when walking and
        // 9.7 when sprinting.
        weight = Mathf.MoveTowards(weight, move.sqrMagnitude > 0 ? 1f : 0f, 6f * Time.deltaTime);
        phase += Time.deltaTime * weight * (5.3f + 4.4f * run);
        // Sways sideways once per cycle and bobs vertically at twice that rate around an eye
        // height of 1.62.
        eyes.localPosition = new Vector3(.018f * Mathf.Sin(phase) * weight,
            1.62f + (.022f + .019f * run) * Mathf.Sin(2 * phase) * weight, 0f);
    }
}

/// <summary>
/// Builds the case, lid, latches and vial, and shares materials between parts that have the same
/// grey and kind.
/// </summary>
public class Ward
{
    public Transform box, lid, left, right, vial;
    Shader shader = Resources.Load<Shader>("Ward");
    /// <summary>
    /// Keyed by grey plus kind times ten; for example, grey 0.005 with kind 2 gives key 20.005.
    /// </summary>
    System.Collections.Generic.Dictionary<float, Material> mats = new System.Collections.Generic.Dictionary<float, Material>();

    public Material Tone(float c, int kind = 0)
    {
        float id = c + kind * 10f;
        if (!mats.ContainsKey(id))
        {
            Material m = new Material(shader);
            m.color = new Color(c, c, c);
            m.SetFloat("_Kind", kind);
            mats.Add(id, m);
        }
        return mats[id];
    }

    public Transform Group(string name, Transform parent, Vector3 pos)
    {
        Transform t = new GameObject(name).transform;
        t.SetParent(parent, false);
        t.localPosition = pos;
        return t;
    }

    /// <summary>
    /// Creates a primitive with a shared material; its collider stays off unless solid is set.
    /// </summary>
    public Transform Part(Transform p, string name, Vector3 pos, Vector3 size, float c, int kind = 0, bool solid = false, PrimitiveType shape = PrimitiveType.Cube)
    {
        Transform t = GameObject.CreatePrimitive(shape).transform;
        t.name = name;
        t.SetParent(p, false);
        t.localPosition = pos;
        t.localScale = size;
        t.GetComponent<Renderer>().sharedMaterial = Tone(c, kind);
        t.GetComponent<Collider>().enabled = solid;
        return t;
    }

    /// <summary>
    /// Reads one model: a part count, then for each part a grey value, a vertex count, an index
    /// count, the xyz floats and the triangle indices. Each part becomes its own child, named with
    /// its index.
    /// </summary>
    public Transform Read(System.IO.BinaryReader b, string name, Transform parent, Vector3 pos)
    {
        Transform t = Group(name, parent, pos);
        int parts = b.ReadInt32();
        for (int p = 0; p < parts; p++)
        {
            float c = b.ReadSingle();
            Vector3[] v = new Vector3[b.ReadInt32()];
            int[] i = new int[b.ReadInt32()];
            for (int k = 0; k < v.Length; k++)
            {
                v[k] = new Vector3(b.ReadSingle(), b.ReadSingle(), b.ReadSingle());
            }
            for (int k = 0; k < i.Length; k++)
            {
                i[k] = b.ReadInt32();
            }
            Mesh mesh = new Mesh();
            mesh.vertices = v;
            mesh.triangles = i;
            mesh.RecalculateNormals();
            Component o = Group(name + "_" + p, t, Vector3.zero);
            o.gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            o.gameObject.AddComponent<MeshRenderer>().sharedMaterial = Tone(c);
        }
        return t;
    }

    public Ward()
    {
        box = Group("CASE", null, new Vector3(0f, 0.003f, 1.28f));
        box.localRotation = Quaternion.Euler(0f, -13f, 0f);
        box.localScale = Vector3.one * 1.18f;
        // The single box collider on the root makes the case solid, since the mesh parts have no
        // colliders.
        BoxCollider c = box.gameObject.AddComponent<BoxCollider>();
        c.center = Vector3.up * 0.09f;
        c.size = new Vector3(.53f, .18f, .38f);
        // Models are read in stream order. The latches are parented to the lid so they swing with
        // it.
        using (System.IO.BinaryReader d = new System.IO.BinaryReader(new System.IO.MemoryStream(Resources.Load<TextAsset>("Case").bytes)))
        {
            Read(d, "CASE_BODY", box, Vector3.zero);
            lid = Read(d, "CASE_LID", box, new Vector3(0f, .145f, .17f));
            left = Read(d, "LATCH_1", lid, new Vector3(-.145f, .02f, -.346f));
            right = Read(d, "LATCH_2", lid, new Vector3(.145f, .02f, -.346f));
            vial = Read(d, "MUTAGEN", box, Vector3.up * .102f);
        }
    }
}

public sealed class Story
{
    /// <summary>
    /// Beats run in the order declared; Walk allows free control only in Find and Changed.
    /// </summary>
    public enum Beat { Wake, Find, Open, Take, Lift, Carry, Slip, Changed }
    public Beat state;
    Ward w;
    Transform eye, player, spill;
    public Followers followers;
    Camera cam;
    /// <summary>
    /// start and angle hold the eye pose taken when a beat begins; capHome, capStart and capAngle
    /// hold the vial pose at the start of the lift and of the slip.
    /// </summary>
    Vector3 start, capStart, capHome;
    Quaternion angle, capAngle;
    float t;

    public bool Free { get { return state == Beat.Find || state == Beat.Changed; } }

    static Vector3 V(float x, float y, float z) { return new Vector3(x, y, z); }
    static Quaternion Q(float x, float y, float z) { return Quaternion.Euler(x, y, z); }
    /// <summary>
    /// A smoothstep over the time spent in the current beat, 0 before a and 1 after b; for example,
    /// S(2, 4) at t = 3 gives 0.5.
    /// </summary>
    float S(float a, float b) { return Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(a, b, t)); }

    public Story(Transform camera)
    {
        eye = camera;
        player = eye.parent;
        cam = eye.GetComponent<Camera>();
        cam.nearClipPlane = 0.025f;
        w = new Ward();
        followers = new Followers(w);
        spill = w.Group("Spill", null, new Vector3(0.20f, 0.004f, 0.59f));
        // The spill is a triangle fan: vertex 0 stays at the centre, and the 104 rim vertices
        // follow an ellipse of 0.81 by 0.57 with a wobble of up to 26 percent.
        Vector3[] v = new Vector3[105];
        int[] i = new int[104 * 3];
        for (int n = 0; n < 104; n++)
        {
            float around = n * 2f * Mathf.PI / 104;
            float bulge = 1f + .11f * Mathf.Sin(3 * around) + .085f * Mathf.Sin(7 * around + 1f)
                + .043f * Mathf.Sin(17 * around) + .025f * Mathf.Cos(35 * around);
            v[n + 1] = V(.81f * bulge * Mathf.Cos(around), 0f, .57f * bulge * Mathf.Sin(around));
            i[n * 3 + 1] = (n + 1) % 104 + 1;
            i[n * 3 + 2] = n + 1;
            // Places 15 ink drops, at rim points 2, 9 and so on up to 100, pushed 16 percent
            // outward and parented to the spill so they grow with it.
            if (n % 7 == 2)
            {
                Transform drop = w.Part(spill, "Ink", v[n + 1] * 1.16f, V(.055f + .012f * (n % 5), .006f, .039f), .006f, 2, false, PrimitiveType.Sphere);
                drop.localRotation = Q(0, -around * Mathf.Rad2Deg, 0);
            }
        }
        Mesh mesh = new Mesh();
        mesh.vertices = v;
        mesh.triangles = i;
        mesh.RecalculateNormals();
        spill.gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
        spill.gameObject.AddComponent<MeshRenderer>().sharedMaterial = w.Tone(.005f, 2);
        followers.SetPool(spill);
        Reset();
    }

    /// <summary>
    /// The vial's hold offset in eye space, with a slight sway over time.
    /// </summary>
    static Vector3 HoldPoint(float seconds)
    {
        return V(.224f + .002f * Mathf.Sin(seconds * 1.4f), -.198f + .004f * Mathf.Sin(seconds * 2.1f), .635f);
    }

    static Quaternion HoldAngle(float seconds)
    {
        return Q(0f, 0f, -66f + 1.3f * Mathf.Sin(seconds * 1.4f)) * Q(-74f, 12f, 0f);
    }

    /// <summary>
    /// Resets beat time and snapshots the eye pose, so Look blends start from wherever the camera
    /// was.
    /// </summary>
    void Next(Beat b)
    {
        state = b;
        t = 0;
        start = eye.position;
        angle = eye.rotation;
    }

    /// <summary>
    /// At a = 0 the eye keeps its snapshot pose; at a = 1 it sits at pos looking at target.
    /// </summary>
    void Look(Vector3 pos, Vector3 target, float a)
    {
        eye.position = Vector3.Lerp(start, pos, a);
        eye.rotation = Quaternion.Slerp(angle, Quaternion.LookRotation(target - pos), a);
    }

    public void Reset()
    {
        followers.Reset();
        spill.localScale = Vector3.zero;
        w.left.localRotation = w.right.localRotation = w.lid.localRotation = Quaternion.identity;
        w.vial.SetParent(w.box, false);
        w.vial.localPosition = Vector3.up * .102f;
        w.vial.localRotation = Quaternion.identity;
        w.vial.gameObject.SetActive(true);
        Shader.SetGlobalFloat("_Shock", 0f);
        cam.backgroundColor = Color.white * .022f;
        cam.fieldOfView = 68f;
        // Starts the eye low at 0.12 and rolled 78 degrees, as if lying on one side.
        eye.localPosition = V(0f, .12f, 0f);
        eye.localRotation = Q(-6f, -23f, 78f);
        Next(Beat.Wake);
    }

    public void Tick(float dt, bool use, bool move)
    {
        // Keeps the previous time so one-shot events fire only on the frame that crosses their
        // moment.
        float before = t;
        t += dt;
        Vector3 seat = w.box.position;
        switch (state)
        {
            case Beat.Wake:
            {
                float rise = S(2.1f, 3.8f), stand = S(3.92f, 5.75f);
                // The eye rises between 2.1 and 3.8 s and stands between 3.92 and 5.75 s, ending
                // at height 1.62 with pitch 45 and no roll, which matches Walk's defaults.
                eye.localPosition = V(-.13f * Mathf.Sin(Mathf.PI * rise), .12f + .65f * rise + .85f * stand + .038f * Mathf.Sin(Mathf.PI * stand), .18f * Mathf.Sin(Mathf.PI * stand));
                eye.localRotation = Q(-6f + 29f * rise + 22f * stand + 7f * Mathf.Sin(Mathf.PI * stand), -23f * (1 - rise), 78f * (1 - rise) - 5f * Mathf.Sin(Mathf.PI * stand));
                if (t >= 5.8f)
                {
                    Next(Beat.Find);
                }
                break;
            }
            case Beat.Find:
            {
                Vector3 near = (seat + Vector3.up * .17f) - eye.position;
                // Needs the eye within 2.62 of a point just above the case, facing it within about
                // 35 degrees, with E pressed.
                if (near.magnitude < 2.62f && Vector3.Dot(near.normalized, eye.forward) > .82f && use)
                {
                    Next(Beat.Open);
                }
                break;
            }
            case Beat.Open:
                Look(seat + V(0, .63f, -.58f), seat + V(0, .21f, 0), S(0f, 1.03f));
                // The latches flip 100 degrees one after the other, then the lid opens 109 degrees
                // with a 3 degree overshoot.
                w.left.localRotation = Q(100 * S(.86f, 1.06f), 0, 0);
                w.right.localRotation = Q(100 * S(1.13f, 1.34f), 0, 0);
                w.lid.localRotation = Q(109 * S(1.37f, 2.54f) + 3 * Mathf.Sin(Mathf.PI * S(2.31f, 2.68f)), 0, 0);
                if (t > 2.75f)
                {
                    Next(Beat.Take);
                }
                break;
            case Beat.Take:
                if (use)
                {
                    capHome = w.vial.position;
                    // Detaching with world pose kept leaves the vial where it is while its parent
                    // changes.
                    w.vial.SetParent(null, true);
                    Next(Beat.Lift);
                }
                break;
            case Beat.Lift:
            {
                float pull = S(.05f, 1.32f);
                Look(V(0, 1.62f, 0), V(.48f, 1.15f, 2f), S(.38f, 1.86f));
                // The vial arcs 0.1 upward at the midpoint of the pull while the camera turns away
                // from the case.
                w.vial.position = Vector3.Lerp(capHome, eye.TransformPoint(HoldPoint(0)), pull) + Vector3.up * .1f * Mathf.Sin(Mathf.PI * pull);
                w.vial.rotation = Quaternion.Slerp(w.box.rotation, eye.rotation * HoldAngle(0), pull);
                if (t >= 1.9f)
                {
                    Next(Beat.Carry);
                }
                break;
            }
            case Beat.Carry:
                w.vial.SetPositionAndRotation(eye.TransformPoint(HoldPoint(t)), eye.rotation * HoldAngle(t));
                // After a 0.22 s grace period, any movement key starts the slip; the body itself
                // cannot move in this beat.
                if (move && t > .22f)
                {
                    spill.localScale = Vector3.zero;
                    capStart = w.vial.position;
                    capAngle = w.vial.rotation;
                    Next(Beat.Slip);
                }
                break;
            case Beat.Changed:
                followers.Tick(player.position, dt);
                break;
            case Beat.Slip:
            {
                float duck = S(0f, .58f), fall = S(.19f, 1.14f), settle = S(2.62f, 4.25f);
                Vector3 target = V(.2f, .035f, .59f);
                eye.position = V(.075f * duck, 1.62f - .1f * Mathf.Sin(duck * Mathf.PI) - .33f * fall * (1f - settle), .16f * duck + .08f * fall * (1f - settle));
                eye.rotation = Quaternion.Slerp(angle, Q(73, 18, -4), fall);
                eye.rotation = Quaternion.Slerp(eye.rotation, Q(14, 0, 0), settle);

                Vector3 cap = capStart + V(-.055f, -.07f, .02f);
                float lift = Mathf.Clamp01((t - .34f) / .48f);
                // The vial drops slightly, then flies between 0.34 and 0.82 s on a parabola that
                // peaks 0.28 above the straight line to the spill point.
                w.vial.position = Vector3.Lerp(capStart, cap, S(0f, .34f)) + (target - cap) * lift + Vector3.up * 1.13f * lift * (1f - lift);
                w.vial.rotation = capAngle * Q(150 * lift, 18 * lift, 75 * lift);
                if (t >= .82f)
                {
                    if (before < .82f)
                    {
                        // Hidden once, on the frame it lands; the spill reaches 68 percent of its
                        // size by 1.21 s and full size by 2.05 s.
                        w.vial.gameObject.SetActive(false);
                    }
                    float wide = .68f * S(.82f, 1.21f) + .32f * S(1.04f, 2.05f);
                    spill.localScale = V(wide, 1f, wide);
                }
                // The shock peaks at 0.24 between 2.25 and 2.38 s, widening the view to 72.6
                // degrees.
                float recoil = .24f * (S(1.77f, 2.25f) - S(2.38f, 4.18f));
                Shader.SetGlobalFloat("_Shock", recoil);
                cam.fieldOfView = 68f + 19f * recoil;
                if (before < 2.45f && t >= 2.45f)
                {
                    // The followers get exactly one tick, at 2.45 s.
                    followers.Tick(player.position, dt);
                }
                if (t > 4.28f)
                {
                    eye.localPosition = Vector3.up * 1.62f;
                    Next(Beat.Changed);
                }
                break;
            }
        }
    }
}

[ExecuteAlways]
[RequireComponent(typeof(Camera))]
public class ScreenView : MonoBehaviour
{
    public Material screenMaterial;
    public int resolution = 320;
    [System.NonSerialized]
    public GameMenu menu;
    Material retro;

    /// <summary>
    /// Forces a square aspect before every cull, so the image matches the square texture.
    /// </summary>
    void OnPreCull()
    {
        GetComponent<Camera>().aspect = 1f;
    }

    void OnDisable()
    {
        // Destroy is used in play and DestroyImmediate in the editor, since this component also
        // runs outside play.
        if (!retro)
        {
            return;
        }
        if (Application.isPlaying)
        {
            Destroy(retro);
        }
        else
        {
            DestroyImmediate(retro);
        }
    }

    void OnRenderImage(RenderTexture src, RenderTexture dst)
    {
        // The material is created on first use; without a usable shader the frame is copied
        // through unchanged.
        if (!retro)
        {
            Shader shader = Resources.Load<Shader>("RetroScreen");
            if (!shader || !shader.isSupported)
            {
                Graphics.Blit(src, dst);
                return;
            }
            retro = new Material(shader) { hideFlags = HideFlags.HideAndDontSave };
        }

        // The square size is clamped to 64 to 1024, and the viewport override scales it by the
        // material's pixel factor.
        int size = Mathf.Clamp(resolution, 64, 1024);
        float view = size * retro.GetFloat("_PixelFactor");
        retro.SetVector("_ViewportSizeOverride", new Vector4(view, view, 0f, 0f));
        RenderTexture clean = RenderTexture.GetTemporary(size, size, 0,
            RenderTextureFormat.ARGB32);
        // Point filtering keeps hard pixels when pass 0 scales the image up.
        clean.filterMode = FilterMode.Point;
        RenderTexture intro = null;
        try
        {
            // While the reveal is below 1, the source is first drawn at double size through pass 1
            // together with the caption.
            if (menu && menu.Reveal < 1f)
            {
                intro = RenderTexture.GetTemporary(size * 2, size * 2, 0,
                    RenderTextureFormat.ARGB32);
                screenMaterial.SetFloat("_Reveal", menu.Reveal);
                screenMaterial.SetTexture("_Caption", menu.Caption);
                Graphics.Blit(src, intro, screenMaterial, 1);
            }
            Graphics.Blit(intro ? intro : src, clean, retro);
            screenMaterial.SetFloat("_Aspect", (float)src.width / src.height);
            Graphics.Blit(clean, dst, screenMaterial, 0);
        }
        finally
        {
            // Temporaries are released in finally, so a failed blit does not leak them.
            if (intro)
            {
                RenderTexture.ReleaseTemporary(intro);
            }
            RenderTexture.ReleaseTemporary(clean);
        }
    }
}

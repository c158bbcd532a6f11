// The host's console: runs the frame loop in game time, turns typed commands into control presses,
// text input and touches, and prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Drives the game as a console: the constructor loads the menu, each Execute call turns one
/// command into presses, text or touches followed by a fixed number of frames, and Show reports the
/// resulting screen.
/// </summary>
public class Driver
{
    /// <summary>
    /// Every Step advances the host by exactly this much, about 33 ms, so a command's effect
    /// depends only on how many frames it runs, never on the wall clock.
    /// </summary>
    public const float FrameTime = 1f / 30f;
    /// <summary>
    /// Returned on its own for an unknown command or missing or unparsable arguments, and as the
    /// message for an unknown tap target.
    /// </summary>
    public const string Help =
        "commands: press <control> | type <field> <text> | tap yard|shelf|slot <n> | tap table | drag slot <n> | "
        + "pan <dx> <dy> | pinch in|out | wait <seconds> | show | help | quit";

    /// <summary>
    /// Collects prompt and host log lines seen frame by frame between two Show calls; Show hands
    /// them out once and then empties this.
    /// </summary>
    readonly StringBuilder events = new StringBuilder();
    /// <summary>
    /// Measures the time since the last paced frame, so Step sleeps only for whatever remains of
    /// the frame.
    /// </summary>
    readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();

    /// <summary>
    /// When true, frames are paced to the wall clock as on a device; tests leave it off.
    /// </summary>
    public bool Paced;
    /// <summary>
    /// Index of the first host log line not yet copied into events, so each log line is reported
    /// exactly once.
    /// </summary>
    int logSeen;
    /// <summary>
    /// Prompt text seen in the previous frame; a prompt is reported only when the text changes to
    /// something non-empty.
    /// </summary>
    string lastPrompt = string.Empty;

    /// <summary>
    /// The order matters: host state is reset, preferences are pointed at the file before any
    /// script reads them, and the scenes are registered before the menu is loaded; the 0.1 s run
    /// (three frames) brings the menu up before the first command.
    /// </summary>
    public Driver(string prefsFile)
    {
        Host.Reset();
        PlayerPrefs.FilePath = prefsFile;
        Scenes.Register();
        Application.LoadLevel(Constants.MENU_SCENE);
        Run(0.1f);
    }

    /// <summary>
    /// Goes true once the game asks to quit, for example after the "quit" command's
    /// Application.Quit and its one frame.
    /// </summary>
    public bool Quit { get { return Host.QuitRequested; } }

    /// <summary>
    /// Runs one command line and returns what the screen shows after it.
    /// </summary>
    public string Execute(string line)
    {
        // Empty entries are dropped, so runs of spaces make no empty words; a blank line only
        // shows the screen.
        string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return Show();
        try
        {
            // A missing argument surfaces as IndexOutOfRangeException and a bad number as
            // FormatException, and both are answered with Help. Decimal arguments are parsed with
            // the invariant culture, so "0.5" reads the same everywhere.
            switch (words[0])
            {
            case "press": Press(words[1]); break;
            // The words after the field name are joined with single spaces, so "type nicTextField
            // red   fox" enters "red fox".
            case "type": Type(words[1], string.Join(" ", words.Skip(2))); break;
            // "tap table" takes no index, so n falls back to 0.
            case "tap": Tap(words[1], words.Length > 2 ? int.Parse(words[2]) : 0); break;
            // Only the third word is read, as in "drag slot 3".
            case "drag": DragToSlot(int.Parse(words[2])); break;
            case "pan": Pan(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture)); break;
            // Any word other than "out" pinches in.
            case "pinch": Pinch(words[1] == "out"); break;
            case "wait": Run(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
            case "show": break;
            // One frame gives the host a chance to note the quit request before Quit is read.
            case "quit": Application.Quit(); Run(FrameTime); break;
            default: return Help;
            }
        }
        catch (DriverException e)
        {
            // A problem the user can act on, such as a control that is missing, is put above the
            // screen so the current state is still visible.
            return e.Message + "\n" + Show();
        }
        catch (IndexOutOfRangeException)
        {
            return Help;
        }
        catch (FormatException)
        {
            return Help;
        }
        return Show();
    }

    /// <summary>
    /// Steps while t &lt; seconds - 0.0001. The small margin keeps float drift from adding an extra
    /// frame. For 0.2 s, t runs 0, 0.033, …, 0.167, which is six steps.
    /// </summary>
    public void Run(float seconds)
    {
        for (float t = 0; t < seconds - 0.0001f; t += FrameTime)
        {
            Step();
        }
    }

    void Step()
    {
        if (Paced)
        {
            // Time left in the frame: for example, 33.3 ms minus 10 ms already spent gives a 23 ms
            // sleep. The clock restarts afterwards, so the next frame is measured from this point.
            int wait = (int)(FrameTime * 1000 - clock.ElapsedMilliseconds);
            if (wait > 0) System.Threading.Thread.Sleep(wait);
            clock.Restart();
        }
        Host.Step(FrameTime);
        // Watching after every frame catches prompts that appear and fade inside a single command.
        Watch();
    }

    /// <summary>
    /// Checks the condition before each frame, so it returns true without stepping if the condition
    /// already holds. It runs at most about maxSeconds / FrameTime frames and then checks once
    /// more.
    /// </summary>
    public bool RunUntil(Func<bool> condition, float maxSeconds)
    {
        for (float t = 0; t < maxSeconds; t += FrameTime)
        {
            if (condition()) return true;
            Step();
        }
        return condition();
    }

    // Notes prompts as they appear, so one that fades between two commands is still reported.
    void Watch()
    {
        MessageManager messages = MessageManager.Instance();
        if (messages != null && messages.messageDisplays != null)
        {
            // Only the first message display is read, and missing text counts as empty.
            string prompt = messages.messageDisplays[0].spriteText.Text ?? string.Empty;
            // An empty prompt is not reported, but it still resets lastPrompt, so the same text
            // showing again is reported again.
            if (prompt != lastPrompt && prompt.Length > 0) events.AppendLine("prompt: " + prompt);
            lastPrompt = prompt;
        }
        for (; logSeen < Host.Log.Count; logSeen++) events.AppendLine(Host.Log[logSeen]);
    }

    /// <summary>
    /// Matches on the GameObject name and returns the first match. A failure becomes a
    /// DriverException, which Execute shows to the user.
    /// </summary>
    static T Find<T>(string name) where T : Component
    {
        T found = UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => c.gameObject.name == name);
        if (found == null) throw new DriverException("no " + name + " on the screen");
        return found;
    }

    public void Press(string name)
    {
        // A radio button with the name takes precedence over a plain button of the same name.
        UIRadioBtn radio = UnityEngine.Object.FindObjectsOfType<UIRadioBtn>().FirstOrDefault(c => c.gameObject.name == name);
        bool pressed = radio != null ? radio.Press() : Find<UIButton>(name).Press();
        // Press returns false when the control would not react.
        if (!pressed) throw new DriverException(name + " is hidden or disabled");
        // Six frames give the control's handler time to act before the screen is read.
        Run(0.2f);
    }

    public void Type(string name, string text)
    {
        Find<UITextField>(name).Type(text);
        Run(FrameTime);
    }

    /// <summary>
    /// Rejects a disabled camera, a point behind the camera (z &lt;= 0), and a point outside that
    /// camera's own viewport rather than the whole screen.
    /// </summary>
    Vector2 OnScreen(Camera cam, Vector3 world, string what)
    {
        if (!cam.enabled) throw new DriverException(what + " is not in view");
        Vector3 p = cam.WorldToScreenPoint(world);
        if (p.z <= 0 || !cam.pixelRect.Contains(new Vector2(p.x, p.y))) throw new DriverException(what + " is off the screen");
        return new Vector2(p.x, p.y);
    }

    static Camera BoardCam { get { return BoneGraph.instance.cam; } }

    /// <summary>
    /// Centre of the camera's pixel rect. For the board view (0, 0.25, 1, 0.75) on 800×480, the
    /// rect is x 0, y 120, 800 wide and 360 high, so the centre is (400, 300).
    /// </summary>
    static Vector2 ViewCenter(Camera cam)
    {
        return new Vector2(cam.pixelRect.x + cam.pixelRect.width / 2, cam.pixelRect.y + cam.pixelRect.height / 2);
    }

    public Vector2 TargetPoint(string what, int n)
    {
        // Every target, including the yard and shelf, needs the game scene's board to exist.
        if (BoneGraph.instance == null) throw new DriverException("no table on the screen");
        switch (what)
        {
        case "yard":
            if (n < 0 || n >= BoneYard.instance.Bones.Count) throw new DriverException("no yard domino " + n);
            // Yard dominos are projected through the yard camera, so tapping them fails as "not in
            // view" while the board view is showing.
            return OnScreen(BoneYard.instance.cam, BoneYard.instance.Bones[n].CachedTransform.position, "the yard");
        case "shelf":
            if (n < 0 || n >= DevicePlayer.instance.Bones.Count) throw new DriverException("no shelf domino " + n);
            return OnScreen(DevicePlayer.instance.cam, DevicePlayer.instance.Bones[n].CachedTransform.position, "the shelf");
        case "slot":
            if (n < 0 || n >= BoneGraph.instance.BoneSlots.Count) throw new DriverException("no open slot " + n);
            return OnScreen(BoardCam, BoneGraph.instance.BoneSlots[n].CachedTransform.position, "the slot");
        case "table":
            if (!BoardCam.enabled) throw new DriverException("the board is not in view");
            return ViewCenter(BoardCam);
        }
        // An unknown target reports the command list.
        throw new DriverException(Help);
    }

    public void Tap(string what, int n)
    {
        Vector2 p = TargetPoint(what, n);
        // Press and release fall in separate frames, each followed by a Step, so the UI sees a
        // full tap.
        UIManager.TouchDown(p);
        Step();
        UIManager.TouchUp(p);
        Step();
        Run(0.2f);
    }

    // The finger goes where the target shows in each frame, so it follows a moving camera.
    void Stroke(Vector2 from, Func<Vector2> to)
    {
        // The finger goes down at the start, then moves in eight steps, each i/8 of the way
        // towards wherever the target is in that frame.
        UIManager.TouchDown(from);
        Step();
        for (int i = 1; i <= 8; i++)
        {
            UIManager.TouchMove(Vector2.Lerp(from, to(), i / 8f));
            Step();
        }
        // The target is read again for the release, so the finger lifts where the target is now.
        UIManager.TouchUp(to());
        Step();
    }

    /// <summary>
    /// Where the finger goes to drop the picked domino on the n-th open slot: the board sets the
    /// domino a quarter of the camera's height up the screen from the point the finger's ray hits,
    /// and that may be the top of a slot or bone rather than the table, so the aim is corrected as
    /// the person would, watching the domino.
    /// </summary>
    public static Vector3 AimBelowSlot(int n)
    {
        // The lift is a quarter of the board camera's height, applied along +z (up the screen).
        // With the camera 0.8 up, a slot at z 0.3 gives a first aim of z 0.1.
        Vector3 slot = BoneGraph.instance.BoneSlots[n].CachedTransform.position, lift = new Vector3(0, 0, BoardCam.transform.position.y * 0.25f);
        Vector3 aim = slot - lift, best = aim;
        float bestMiss = float.PositiveInfinity;
        RaycastHit hit;
        // Up to 12 corrections. The camera's culling mask serves as the layer mask, so the ray
        // hits only bones, slots and the table. The loop stops early when the ray hits nothing,
        // and then returns the best aim so far, which is the first aim if no ray hit.
        for (int i = 0; i < 12 && Physics.Raycast(BoardCam.ScreenPointToRay(BoardCam.WorldToScreenPoint(aim)), out hit, Mathf.Infinity, BoardCam.cullingMask); i++)
        {
            // The domino would land at the hit point plus the lift; the miss is how far that falls
            // from the slot.
            Vector3 miss = slot - (hit.point + lift);
            // Height is ignored, so landing on top of a bone is judged only by its place on the
            // table.
            miss.y = 0;
            if (miss.magnitude < bestMiss)
            {
                bestMiss = miss.magnitude;
                best = aim;
            }
            // Full corrections for six rounds, then half steps so the aim settles instead of
            // bouncing between two points.
            aim += miss * (i < 6 ? 1f : 0.5f);
        }
        return best;
    }

    /// <summary>
    /// Drags the picked domino onto an open slot, the finger below the slot so the lifted domino
    /// lands on it.
    /// </summary>
    public void DragToSlot(int n)
    {
        if (BoneGraph.instance == null) throw new DriverException("no table on the screen");
        if (n < 0 || n >= BoneGraph.instance.BoneSlots.Count) throw new DriverException("no open slot " + n);
        // The first aim must be on screen, otherwise the command fails before any touch is made.
        Vector2 to = OnScreen(BoardCam, AimBelowSlot(n), "the place below the slot");
        // The slot object is kept so a change at index n can be noticed during the drag.
        BoneSlot slot = BoneGraph.instance.BoneSlots[n];
        // Once the slot is gone from the board, the finger goes on to the last point it aimed at.
        Func<Vector2> aim = () =>
        {
            // The slot counts as gone if the board has vanished, the list has shrunk, or another
            // slot now sits at index n, for example after the drop fills it. Once gone it stays
            // gone.
            if (BoneGraph.instance == null || n >= BoneGraph.instance.BoneSlots.Count || BoneGraph.instance.BoneSlots[n] != slot) slot = null;
            // While the slot remains, the aim is recomputed every frame and stored in `to`, so
            // `to` always holds the last point aimed at.
            return slot == null ? to : to = BoardCam.WorldToScreenPoint(AimBelowSlot(n));
        };
        // The finger starts beside it, so the move is a drag and not a tap.
        Stroke(to + new Vector2(to.x > ViewCenter(BoardCam).x ? -60 : 60, 0), aim);
        // Fifteen frames let the drop finish before the screen is read.
        Run(0.5f);
    }

    public void Pan(float dx, float dy)
    {
        // The drag starts at the board centre, and the end point is fixed at that centre plus (dx,
        // dy) in pixels.
        Vector2 from = TargetPoint("table", 0);
        Stroke(from, () => from + new Vector2(dx, dy));
        Run(0.2f);
    }

    /// <summary>
    /// Two fingers on the board moving apart (out: zoom in) or together (in: zoom out).
    /// </summary>
    public void Pinch(bool apart)
    {
        Vector2 c = TargetPoint("table", 0);
        // The finger distance in pixels goes from 40 to 160 when the fingers move apart, and the
        // reverse when they close.
        float from = apart ? 40 : 160, to = apart ? 160 : 40;
        for (int i = 0; i <= 8; i++)
        {
            // Each finger sits half the distance from the centre: for an outward pinch, 20 px at
            // the first frame and 80 px at the last.
            float d = Mathf.Lerp(from, to, i / 8f) / 2;
            // The first frame begins both touches, the ninth ends them, and the frames between
            // move them.
            TouchPhase phase = i == 0 ? TouchPhase.Began : i == 8 ? TouchPhase.Ended : TouchPhase.Moved;
            Input.SetTouches(MakeTouch(0, c - new Vector2(d, 0), phase), MakeTouch(1, c + new Vector2(d, 0), phase));
            Step();
        }
        // Touches are cleared after the Ended frame, so the following frames see no fingers.
        Input.SetTouches();
        Run(0.2f);
    }

    static Touch MakeTouch(int finger, Vector2 position, TouchPhase phase)
    {
        Touch touch = new Touch();
        touch.fingerId = finger;
        touch.position = position;
        touch.phase = phase;
        return touch;
    }

    /// <summary>
    /// Written as "top:bottom", the form used for every domino in the table listing.
    /// </summary>
    static string Name(Bone bone)
    {
        return string.Format("{0}:{1}", bone.TopRank, bone.BottomRank);
    }

    /// <summary>
    /// What the screen shows: the scene's visible controls and texts, then in the game the table.
    /// </summary>
    public string Show()
    {
        // Watch runs first so a prompt on screen right now is included.
        Watch();
        StringBuilder s = new StringBuilder();
        s.Append(events);
        // Each event is printed once; the next Show starts fresh.
        events.Clear();
        s.AppendLine("[" + Application.loadedLevelName + "]");
        List<string> controls = new List<string>();
        foreach (UIButton b in UnityEngine.Object.FindObjectsOfType<UIButton>())
        {
            // Only active, unhidden buttons are listed; a button that would not react is marked
            // disabled.
            if (b.gameObject.active && !b.IsHidden()) controls.Add(string.Format("{0} \"{1}\"{2}", b.gameObject.name, b.Text, b.controlIsEnabled ? "" : " (disabled)"));
        }
        foreach (UIRadioBtn r in UnityEngine.Object.FindObjectsOfType<UIRadioBtn>())
        {
            // A selected radio button shows as (*).
            if (r.gameObject.active && !r.IsHidden()) controls.Add(r.gameObject.name + (r.Value ? " (*)" : " ( )"));
        }
        foreach (UITextField f in UnityEngine.Object.FindObjectsOfType<UITextField>())
        {
            if (f.gameObject.active && !f.IsHidden()) controls.Add(string.Format("{0} [{1}]", f.gameObject.name, f.Text));
        }
        s.AppendLine("controls: " + string.Join(", ", controls));
        foreach (SpriteText t in UnityEngine.Object.FindObjectsOfType<SpriteText>())
        {
            // Button captions are skipped because they already appear beside their button.
            bool buttonText = t.transform.parent != null && t.transform.parent.GetComponent<UIButton>() != null;
            if (!buttonText && t.gameObject.active && !t.IsHidden() && !string.IsNullOrEmpty(t.Text)) s.AppendLine(t.gameObject.name + ": " + t.Text);
        }
        // The table is listed only once the game has a state and its dominos exist.
        if (GameManager.instance != null && GameManager.instance.State != null && BoneManager.instance.Bones != null) ShowTable(s);
        return s.ToString();
    }

    static void ShowTable(StringBuilder s)
    {
        GameStateModel state = GameManager.instance.State;
        // Rounds are shown counting from one, with the total as SetSize + 1. For a set size of 6
        // this reads "round 1 of 7, double-6 set". The view reads "yard" while the yard camera is
        // on.
        s.AppendLine(string.Format("round {0} of {1}, double-{2} set, {3}, view: {4}", state.RoundNumber + 1, state.SetSize + 1, state.SetSize,
            state.GameState, BoneYard.instance.cam.enabled ? "yard" : "board"));
        foreach (BasePlayer p in GameManager.instance.Players)
        {
            if (p == null) continue;
            // The player whose index in Players equals CurrentTurnPlayer is marked "* ", but only
            // when there is at least one player.
            bool turn = state.NumPlayers > 0 && GameManager.instance.Players.IndexOf(p) == state.CurrentTurnPlayer;
            s.AppendLine(string.Format("{0}{1}: {2} points, {3} dominos [{4}]", turn ? "* " : "  ", p.Nic, p.PointsInGame(), p.Bones.Count, p.TurnStates));
        }
        // A domino without a parent is the opener; every other one names its parent and its
        // position on it.
        s.AppendLine("board: " + string.Join(", ", BoneGraph.instance.Bones.Select(b =>
            b.CachedParentBone == null ? Name(b) + " (opener)" : string.Format("{0} on {1} at {2}", Name(b), Name(b.CachedParentBone), b.CachedParentBone.PositionOfBone(b)))));
        // These indices are the n used by "tap slot" and "drag slot".
        s.AppendLine("open slots: " + string.Join(", ", BoneGraph.instance.BoneSlots.Select((slot, i) =>
            slot.CachedParentBone == null ? i + ": opening" : string.Format("{0}: {1} of {2}", i, slot.CachedParentBone.PositionOfSlot(slot), Name(slot.CachedParentBone)))));
        DevicePlayer me = DevicePlayer.instance;
        // These indices are the n used by "tap shelf".
        s.AppendLine("shelf: " + string.Join(", ", me.Bones.Select((b, i) => i + ": " + Name(b))) + (me.PickedBone != null ? " (picked " + Name(me.PickedBone) + ")" : ""));
        s.AppendLine("yard: " + BoneYard.instance.Bones.Count + " dominos face down");
        ChickieMusicNotes notes = UnityEngine.Object.FindObjectOfType<ChickieMusicNotes>();
        // Music notes are reported by the domino they are parented to.
        if (notes != null && notes.transform.parent != null) s.AppendLine("music notes over " + Name(notes.transform.parent.GetComponent<Bone>()));
    }
}

/// <summary>
/// Thrown for problems that Execute turns into a message shown above the screen, rather than
/// letting them end the run.
/// </summary>
public class DriverException : Exception
{
    public DriverException(string message) : base(message) { }
}

using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Plays the device player's side as a person would, through the example's commands: taps yard
/// dominoes, picks a fitting domino on the shelf and drags it onto a slot, draws and passes.
/// </summary>
public class Bot
{
    public readonly Driver Driver;
    public readonly string PrefsFile;

    public Bot(string prefsFile = null)
    {
        PrefsFile = prefsFile ?? Path.Combine(Path.GetTempPath(), "chickie-test-" + Guid.NewGuid().ToString("N") + ".txt");
        if (prefsFile == null && File.Exists(PrefsFile)) File.Delete(PrefsFile);
        Driver = new Driver(PrefsFile);
    }

    public string Do(string command)
    {
        string screen = Driver.Execute(command);
        Assert(!screen.StartsWith("no ") && !screen.Contains(" is hidden or disabled") && !screen.StartsWith("commands:"), command + " failed:\n" + screen);
        return screen;
    }

    static void Assert(bool condition, string message)
    {
        if (!condition) throw new Exception(message);
    }

    public static bool Visible(string control)
    {
        UIButton button = UnityEngine.Object.FindObjectsOfType<UIButton>().FirstOrDefault(b => b.gameObject.name == control);
        return button != null && button.gameObject.active && !button.IsHidden() && button.controlIsEnabled;
    }

    /// <summary>
    /// Stores a saved game through GameManager.Store, which makes it the last game, and reopens the menu.
    /// </summary>
    public void StoreGameAndReopenMenu(GameStateModel game)
    {
        GameManager.Store(game);
        Application.LoadLevel(Constants.MENU_SCENE);
        Driver.Run(0.2f);
    }

    public void NewGame(byte setSize, AIDifficulty difficulty, byte doubleBlank = 0)
    {
        Do("press playNowCpuButton");
        Do(setSize == 6 ? "press double6SetButton" : "press double9SetButton");
        Do(difficulty == AIDifficulty.EASY ? "press aiEasyButton" : difficulty == AIDifficulty.MEDIUM ? "press aiMediumButton" : "press aiHardButton");
        Do(doubleBlank == 50 ? "press doubleBlank50Button" : "press doubleBlank0Button");
        Do("press okButton");
        Driver.RunUntil(() => GameManager.instance != null && GameManager.instance.State != null, 2);
    }

    /// <summary>
    /// The shelf index and slot index of a legal move, or null.
    /// </summary>
    public static Tuple<int, int> FindMove()
    {
        var hand = DevicePlayer.instance.Bones;
        var slots = BoneGraph.instance.BoneSlots;
        for (int i = 0; i < hand.Count; i++)
        {
            for (int j = 0; j < slots.Count; j++)
            {
                Bone parent = slots[j].CachedParentBone;
                if (parent == null ? hand[i] == GameManager.instance.RequiredRoundOpeningBone() : parent.MatchesBoneOnGraph(hand[i]))
                {
                    return Tuple.Create(i, j);
                }
            }
        }
        return null;
    }

    // A person pans the board until the place below the slot, where the finger goes, is in view.
    void Reach(int slot)
    {
        Camera cam = BoneGraph.instance.cam;
        for (int tries = 0; tries < 12; tries++)
        {
            Vector3 p = cam.WorldToScreenPoint(Driver.AimBelowSlot(slot));
            Rect view = cam.pixelRect;
            float margin = 20;
            float dx = p.x < view.x + margin ? 60 : p.x > (view.x + view.width) - margin ? -60 : 0;
            float dy = p.y < view.y + margin ? 60 : p.y > (view.y + view.height) - margin ? -60 : 0;
            if (dx == 0 && dy == 0) return;
            Do(string.Format("pan {0} {1}", dx, dy));
        }
    }

    /// <summary>
    /// One action of the device player, if it is its turn to act. True when it acted.
    /// </summary>
    public bool Act()
    {
        if (GameManager.instance == null || GameManager.instance.State == null || BoneManager.instance.Bones == null) return false;
        if (GameUIController.instance.ModalPanelIsShowing) return false;
        DevicePlayer me = DevicePlayer.instance;
        bool dealing = GameManager.instance.State.GameState == GameState.WaitingForStart && me.Bones.Count < BoneManager.instance.BonesPerPlayer();
        if ((dealing || me.IsDrawingState()) && BoneYard.instance.cam.enabled && BoneYard.instance.Bones.Count > 0)
        {
            Do("tap yard 0");
            return true;
        }
        if (!me.IsPlayingState() || me.IsDrawingState() || BoneYard.instance.cam.enabled) return false;
        Tuple<int, int> move = FindMove();
        if (move != null)
        {
            Driver.RunUntil(() => BoneGraph.instance.State != BoneGraphState.reframe, 3); // the board's camera settles
            Reach(move.Item2);
            Do("tap shelf " + move.Item1);
            Bone picked = me.PickedBone;
            Do("drag slot " + move.Item2);
            Assert(BoneGraph.instance.Bones.Contains(picked), "drag slot " + move.Item2 + " missed:\n" + Driver.Show());
            return true;
        }
        if (Visible("drawButton"))
        {
            Do("press drawButton");
            return true;
        }
        if (Visible("passButton"))
        {
            Do("press passButton");
            return true;
        }
        return false;
    }

    /// <summary>
    /// Plays until the condition holds; false when maxSeconds of game time pass first.
    /// </summary>
    public bool PlayUntil(Func<bool> done, float maxSeconds)
    {
        float start = Time.time;
        while (!done())
        {
            if (Time.time - start > maxSeconds) return false;
            if (!Act()) Driver.Run(0.2f);
        }
        return true;
    }
}

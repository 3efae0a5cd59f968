// The start: does the engine's part (README, "Start").
using System;
using CrossingSouls.Player;
using UnityEngine;

public static class Program
{
    public const int FramesPerLine = 60;

    // Reads one key name a line from standard input (an engine KeyCode name: Return, Space, DownArrow, D, ...). Each
    // line is one second of frames, the key held in its first frame; an empty line lets the second pass without a
    // key. Prints what the game logs, its state changes, the conversation's lines and where the active hero moves.
    // Ends at the end of input or when the game quits.
    public static int Main(string[] args)
    {
        Boot.Prepare();
        GameManager.OnStateChanged += s => Console.WriteLine("[host] state " + s);
        Boot.Start();

        string line;
        string lastHero = null, lastLine = null;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            KeyCode key = KeyCode.None;
            line = line.Trim();
            if (line.Length > 0 && !Enum.TryParse(line, true, out key))
                Console.WriteLine("[host] unknown key " + line);
            for (int i = 0; i < FramesPerLine && !Engine.QuitRequested; i++)
            {
                if (key != KeyCode.None) Engine.SetKey(key, i == 0);
                Engine.Frame();
            }
            string said = Line();
            if (said != null && said != lastLine) Console.WriteLine("[host] " + said);
            lastLine = said;
            string hero = Hero();
            if (hero != null && hero != lastHero) Console.WriteLine("[host] " + hero);
            lastHero = hero;
        }
        return 0;
    }

    // The line a conversation shows (Space reads on).
    static string Line()
    {
        var state = PixelCrushers.DialogueSystem.DialogueManager.IsConversationActive ? PixelCrushers.DialogueSystem.DialogueManager.CurrentConversationState : null;
        if (state == null || state.subtitle == null || string.IsNullOrEmpty(state.subtitle.dialogueEntry.DialogueText)) return null;
        return state.subtitle.speakerInfo.Name + ": " + state.subtitle.dialogueEntry.DialogueText;
    }

    // The active hero and where it stands, while the game is playing.
    static string Hero()
    {
        if (!GameManager.IsAwake || GameManager.State != GameManager.States.Playing) return null;
        var hero = PlayerManager.Instance.ActiveCharacter;
        if (hero == null || !hero.gameObject.activeInHierarchy) return null;
        Vector3 p = hero.Parent.PlayerWorldPosition.ShadowTransform.position;
        return hero.CharacterName + " in " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + " at (" + p.x.ToString("F2") + ", " + p.y.ToString("F2") + ")";
    }
}

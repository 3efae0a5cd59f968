// The start: does the engine's part (README, "Start").
using System;
using UnityEngine;

public static class Program
{
    public const int FramesPerLine = 60;

    // Reads one key name a line from standard input (an engine KeyCode name: Return, DownArrow, D, ...). Each line
    // is one second of frames with that key held in its first frame; an empty line lets the second pass without a
    // key. Ends at the end of input or when the game quits.
    public static int Main(string[] args)
    {
        Boot.Prepare();
        GameManager.OnStateChanged += s => Console.WriteLine("[host] state " + s);
        Boot.Start();

        string line;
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
            if (key != KeyCode.None) Engine.SetKey(key, false);
        }
        return 0;
    }
}

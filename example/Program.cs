// The start: boots the game at its title scene as Unity would, prints the log, and stops when the game quits
// (Steam's stand-in answers "not owned", so SteamDirector.Init quits at boot) or after about 5 seconds of frames.
using System;
using System.IO;
using UnityEngine;

namespace Example
{
    static class Program
    {
        static int Main()
        {
            Host.Reset(Path.Combine(Path.GetTempPath(), "game-example-save"));
            EngineHost.LogWritten += Console.WriteLine;
            Host.RegisterGlobal();
            Host.RegisterTitleScene(playIntro: true);
            Console.WriteLine("Save folder: " + EngineHost.PersistentDataPath);
            EngineHost.LoadSceneNow("TitleMenu");
            int frames = 0, max = (int)(5f / EngineHost.DeltaTime);
            // Like Unity, the frame in which Application.Quit() was called still runs to its end.
            do { EngineHost.RunFrame(); frames++; } while (!EngineHost.QuitRequested && frames < max);
            Console.WriteLine(EngineHost.QuitRequested
                ? $"Stopped after {frames} frame(s): the game asked to quit (the store says it is not owned)."
                : $"Stopped after {frames} frames ({frames * EngineHost.DeltaTime:0.#} s) without a quit.");
            return 0;
        }
    }
}

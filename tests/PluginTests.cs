/*
 * Drives the plugin in two ways. Run starts Game.dll as a separate dotnet process in a fresh
 * temporary game folder, pipes the commands in, and splits the output into one screen per command.
 * Edit rewrites the saved config between runs, so a later run starts from the edited file. Other
 * tests call Loader.Load in this process and inspect Harmony's patch info, MonoBehaviour.all and
 * the redirected console.
 */
using System.Diagnostics;
using BepInEx;
using CombatIndicator;
using HarmonyLib;
using UnityEngine;

// The jobs through the stand-in game, started as README says; loading and reattaching in this process.
public class PluginTests
{
    const string Red = "crosshair RGBA(1, 0, 0, 1)";
    const string White = "crosshair RGBA(1, 1, 1, 1)";
    static readonly string PluginDll = Path.Combine(AppContext.BaseDirectory, "CombatIndicator.dll");

    static string NewGameDir() => Directory.CreateTempSubdirectory().FullName;

    static string Cfg(string dir) => Path.Combine(dir, "BepInEx", "config", "CombatIndicator.cfg");

    /// <summary>
    /// This is a plain text replace, so a "from" that is not in the file leaves the file unchanged,
    /// and only a later assertion fails.
    /// </summary>
    static void Edit(string dir, string from, string to) => File.WriteAllText(Cfg(dir), File.ReadAllText(Cfg(dir)).Replace(from, to));

    /// <summary>Runs the game in dir; element i is the screen after command i, element 0 the load log.</summary>
    static string[] Run(string dir, params string[] commands)
    {
        // Only the working directory points the game at dir; Edit and Cfg later expect the config
        // to be written under it.
        var start = new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "Game.dll")])
            { WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true };
        using var game = Process.Start(start)!;
        game.StandardInput.Write(string.Join('\n', commands) + "\n");
        // Closing stdin gives the game the end of its input; ReadToEnd then returns once the game
        // closes its output.
        game.StandardInput.Close();
        var output = game.StandardOutput.ReadToEnd();
        game.WaitForExit();
        // Output "log> s1> s2" splits into ["log", "s1", "s2"], so screen i follows command i. A
        // screen that itself printed "> " would shift the indexes.
        return output.Split("> ");
    }

    [Fact]
    public void LoaderLoadsThePluginWithItsConfigPatchAndBehaviour()
    {
        var dir = NewGameDir();
        var log = new StringWriter();
        // The stub's ManualLogSource writes to Console, so the load log lands in this writer.
        Console.SetOut(log);
        Loader.Load(dir, PluginDll);
        var cfg = File.ReadAllText(Cfg(dir));
        // The folder is new and has no file yet, so each Bind saves its default, and these are the
        // plugin's default values.
        foreach (var setting in new[] { "Enabled = True", "RedCrosshair = False", "ShowText = True", "InCombat = InCombat",
                     "OutOfCombat = OutOfCombat", "Alpha = 0.1961", "OffsetX = 245", "OffsetY = 27.5", "Scale = 0.625" })
            Assert.Contains(setting, cfg);
        var patches = Harmony.GetPatchInfo(typeof(DramaManager).GetMethod(nameof(DramaManager.ChangeState)));
        Assert.Contains(patches.Postfixes, p => p.owner == "CombatIndicator");
        Assert.Contains(MonoBehaviour.all, b => b is CombatIndicatorBehaviour);
        Assert.Contains("[Info   :CombatIndicator] [CombatIndicator] v1.1.0 loaded", log.ToString());

        Edit(dir, "OffsetX = 245", "OffsetX = 10");
        Edit(dir, "Scale = 0.625", "Scale = 5");
        // The second load reads the file, and file values win. Each value passes through
        // SetSerializedValue into the Value setter, which clamps it to the setting's range, so the
        // 5 is expected back as 2.
        var config = Loader.Load(dir, PluginDll)[0].Config;
        Assert.Equal(10f, config["2-Text", "OffsetX"].BoxedValue);
        Assert.Equal(2f, config["2-Text", "Scale"].BoxedValue);
    }

    [Fact]
    public void CombatTextFollowsTheStateAndTheTextSettings()
    {
        var dir = NewGameDir();
        var screen = Run(dir, "Combat", "Exploration");
        Assert.Contains("CombatIndicatorText \"InCombat\" at (245, 27.5, 0) scale 0.625 alpha 0.1961", screen[1]);
        Assert.Contains("CombatIndicatorText \"OutOfCombat\" at (245, 27.5, 0)", screen[2]);

        Edit(dir, "InCombat = InCombat", "InCombat = Fight");
        Assert.Contains("CombatIndicatorText \"Fight\"", Run(dir, "Combat")[1]);
    }

    [Fact]
    public void CrosshairTurnsRedInCombatOnlyWhenAsked()
    {
        // RedCrosshair defaults to false, so the first Combat leaves the crosshair white.
        // screen[4] and screen[5] follow the second Combat and Exploration, after the setting was
        // turned on.
        var screen = Run(NewGameDir(), "Combat", "Exploration", "set 1-General.RedCrosshair true", "Combat", "Exploration");
        Assert.Contains(White, screen[1]);
        Assert.Contains(Red, screen[4]);
        Assert.Contains(White, screen[5]);
    }

    [Fact]
    public void TextAttachesToEachNewPanelAndAPanelHoldingOneGetsItBack()
    {
        // screen[2] is right after the reload, when the new panel has no text yet. By screen[3]
        // the text has attached again.
        var screen = Run(NewGameDir(), "wait 1", "reload", "wait 0.1");
        Assert.Contains("CombatIndicatorText", screen[1]);
        Assert.DoesNotContain("CombatIndicatorText", screen[2]);
        Assert.Contains("CombatIndicatorText", screen[3]);

        Loader.Load(NewGameDir(), PluginDll);
        var (a, b) = (GameScene.NewStatus(), GameScene.NewStatus());
        // Panel a is updated twice but must still hold exactly one text child, so a repeat update
        // must not add a duplicate.
        a.UpdateBPM();
        b.UpdateBPM();
        a.UpdateBPM();
        foreach (var status in new[] { a, b })
            Assert.Single(Enumerable.Range(0, status.transform.childCount), i => status.transform.GetChild(i).name == "CombatIndicatorText");
    }

    [Fact]
    public void WatchdogAppliesTheCurrentStateThenReappliesTheLastKnownOne()
    {
        // The Combat state arrives while the indicator is disabled. screen[5] follows the first
        // 2.1 s wait after enabling it again, and screen[7] shows that a text changed later is
        // reapplied after another wait.
        var screen = Run(NewGameDir(), "set 1-General.RedCrosshair true", "set 1-General.Enabled false", "Combat",
            "set 1-General.Enabled true", "wait 2.1", "set 2-Text.InCombat Fight", "wait 2.1");
        Assert.Contains(Red, screen[5]);
        Assert.Contains("CombatIndicatorText \"InCombat\"", screen[5]);
        Assert.Contains("CombatIndicatorText \"Fight\"", screen[7]);
    }

    [Fact]
    public void MasterSwitchRemovesTheIndicatorUntilTurnedOnAgain()
    {
        var dir = NewGameDir();
        // screen[4], taken after waiting 3 s with Enabled off, must show no text and a white
        // crosshair. screen[6] expects both to return after enabling.
        var screen = Run(dir, "set 1-General.RedCrosshair true", "Combat", "set 1-General.Enabled false", "wait 3",
            "set 1-General.Enabled true", "wait 2.1");
        Assert.Contains(Red, screen[2]);
        Assert.DoesNotContain("CombatIndicatorText", screen[4]);
        Assert.Contains(White, screen[4]);
        Assert.Contains("CombatIndicatorText \"InCombat\"", screen[6]);
        Assert.Contains(Red, screen[6]);

        // Here the master switch is already off in the file at start, so no text appears even
        // after 3 s.
        Edit(dir, "Enabled = True", "Enabled = False");
        Assert.DoesNotContain("CombatIndicatorText", Run(dir, "wait 3")[1]);
    }

    [Fact]
    public void ShowTextOffRemovesTheTextAndOnBringsItBack()
    {
        // screen[3] is the screen after the 0.1 s wait that follows turning ShowText off.
        var screen = Run(NewGameDir(), "Combat", "set 1-General.ShowText false", "wait 0.1", "set 1-General.ShowText true", "wait 0.1");
        Assert.DoesNotContain("CombatIndicatorText", screen[3]);
        Assert.Contains("CombatIndicatorText \"InCombat\"", screen[5]);
    }
}

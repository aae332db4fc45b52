// The stand-in game: loads the plugin as BepInEx does, builds the scene, then reads commands, one a
// line, and prints what the screen shows after each. The current folder is the game folder.
using System.Globalization;
using BepInEx;
using TMPro;
using UnityEngine;

CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
var plugins = Loader.Load(Environment.CurrentDirectory, Path.Combine(AppContext.BaseDirectory, "CombatIndicator.dll"));
GameScene.Build();

for (string? line; (line = Console.ReadLine()) != null;)
{
    var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    Console.WriteLine("> " + line);
    try
    {
        if (words[0] == "wait") Frames.Run(float.Parse(words[1]));
        else if (words[0] == "reload") GameScene.Reload();
        else if (words[0] == "set")
        {
            var name = words[1].Split('.', 2);
            plugins[0].Config[name[0], name[1]].SetSerializedValue(words[2]);
        }
        else if (Enum.IsDefined(typeof(DRAMA_State), words[0])) DramaManager.ChangeState(Enum.Parse<DRAMA_State>(words[0]));
        else throw new ArgumentException("unknown command or state: " + words[0]);
    }
    catch (Exception e)
    {
        Console.WriteLine("error: " + e.Message);
        continue;
    }
    Show(GuiManager.PlayerLayer!.m_playerStatus!.transform);
    Console.WriteLine("crosshair " + GuiManager.CrosshairLayer!.m_circleCrosshair!.color);
}

// Each text under the status panel: name, text, local position, scale and alpha.
static void Show(Transform parent)
{
    for (var i = 0; i < parent.childCount; i++)
    {
        var child = parent.GetChild(i);
        if (child.GetComponent<TextMeshPro>() is { } t)
            Console.WriteLine($"{t.name} \"{t.text}\" at {child.localPosition} scale {child.localScale.x} alpha {t.color.a}");
        Show(child);
    }
}

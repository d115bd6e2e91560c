// The start: plays the host's part (BepInEx loading the plug-ins, Unity's frames, a player with a gun,
// the game's mod options menu), driven by commands on standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AmmoNumbers;
using BepInEx;
using BepInEx.Bootstrap;
using TMPro;
using TooMuchHUD;
using UnboundLib;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

// Reads one command per line from standard input until input ends or a line is "quit". Each
// command runs against the list of guns made so far and the menu last opened, and then one frame
// of a sixtieth of a second is stepped, so Start and Update follow every command. Start-up can
// point the config folder elsewhere and loads the plug-ins. With --toomuchhud it also loads
// StatusHUDMod and makes a health text object. One frame is stepped before the loop so that
// everything made at load has had Start before the first command. Show and List only print; they
// read the guns and menu locals.
bool tooMuchHud = args.Contains("--toomuchhud");
// --config takes the next argument as the folder. Paths.ConfigPath must be set before
// Chainloader.Load, because each plug-in's constructor builds its .cfg path from it.
int configAt = Array.IndexOf(args, "--config");
if (configAt >= 0)
{
    Paths.ConfigPath = args[configAt + 1];
}
// The loader puts TooMuchHUD first, as AmmoNumbers soft-depends on it.
Chainloader.Load(tooMuchHud ? new[] { typeof(AmmoNumbersPlugin), typeof(StatusHUDMod) } : new[] { typeof(AmmoNumbersPlugin) });
// player stays null without --toomuchhud, so the health command then throws
// NullReferenceException, which the catch below prints.
HealthBarText player = tooMuchHud ? new GameObject("Health").AddComponent<HealthBarText>() : null;
List<GunAmmo> guns = new List<GunAmmo>();
GameObject menu = null;
FrameLoop.Step(1f / 60f);

string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // Number reads the word at the given index as an invariant-culture float, or gives the
    // fallback when the command has fewer words: "fire" gives 1 and "fire 3" gives 3. A word that
    // is not a number throws FormatException, which is caught and printed below.
    float Number(int at, float fallback) => words.Length > at ? float.Parse(words[at], CultureInfo.InvariantCulture) : fallback;
    // A mistyped command is told and skipped, as a console would.
    try
    {
        switch (words.FirstOrDefault())
        {
            case "gun":
                GunAmmo gun = new GameObject("Gun").AddComponent<GunAmmo>();
                // The size is truncated to int: "gun 2.9" makes a 2-round magazine, and "gun"
                // alone makes a 3-round one.
                gun.maxAmmo = (int)Number(1, 3);
                guns.Add(gun);
                break;
            case "fire":
                // All K shots go to the newest gun within the same frame. guns.Last() throws
                // InvalidOperationException when no gun has been made yet.
                for (int i = 0; i < Number(1, 1); i++)
                {
                    guns.Last().Shoot();
                }
                break;
            case "reload":
                guns.Last().ReloadAmmo();
                break;
            case "wait":
                // FrameLoop.Run turns seconds into rounded whole frames: "wait 0.1" runs 6 frames,
                // and the loop's own step after the command adds a seventh.
                FrameLoop.Run(Number(1, 1));
                break;
            case "show":
                Show();
                break;
            case "menu":
                // The name is the rest of the line joined back with single spaces, so names of
                // several words work. An unknown name leaves menu null, and List then prints "no
                // such menu".
                menu = Unbound.OpenMenu(string.Join(" ", words.Skip(1)));
                List();
                break;
            case "click":
                GameObject clicked = menu.transform.GetChild((int)Number(1, 0)).gameObject;
                clicked.GetComponent<Button>()?.onClick.Invoke();
                if (clicked.GetComponent<Toggle>() is Toggle toggle)
                {
                    toggle.isOn = !toggle.isOn;
                }
                List();
                break;
            case "slide":
                // Setting Slider.value clamps V to the slider's range and fires its listeners only
                // when the clamped value differs from the current one.
                menu.transform.GetChild((int)Number(1, 0)).GetComponent<Slider>().value = Number(2, 0);
                List();
                break;
            case "hit":
            case "heal":
                // hit and heal share this call; the flag is true only for heal, and the amount
                // defaults to 10.
                HUDText.Pop(Number(1, 10), words[0] == "heal");
                break;
            case "health":
                player.health = Number(1, 100);
                break;
            case null:
                break;
            default:
                Console.WriteLine("commands: gun N, fire [K], reload, wait S, show, menu NAME, click I, slide I V, hit N, heal N, health H, quit");
                break;
        }
    }
    catch (Exception e)
    {
        Console.WriteLine(e.Message);
    }
    // The step runs after every command, including a failed or blank one, so an empty line still
    // advances one frame.
    FrameLoop.Step(1f / 60f);
}

// Prints each gun's ammo text, with its colour as RRGGBB hex, size and local position. The text is
// found with includeInactive, so a hidden number is still listed. After the guns come every
// HUDText and HealthBarText on an active object.
void Show()
{
    foreach (GunAmmo gun in guns)
    {
        TextMeshProUGUI number = gun.GetComponentInChildren<TextMeshProUGUI>(true);
        Vector3 at = number.transform.localPosition;
        Console.WriteLine($"gun {guns.IndexOf(gun) + 1}: \"{number.text}\" {(number.gameObject.activeSelf ? "shown" : "hidden")}, #{ColorUtility.ToHtmlStringRGB(number.color)}, " +
                          $"size {number.fontSize:0.###} at ({at.x:0.###}, {at.y:0.###}), ammo blocks {(gun.ammoBlocks.gameObject.activeSelf ? "shown" : "hidden")}");
    }
    foreach (Object hud in Object.FindObjectsOfType(typeof(HUDText)).Concat(Object.FindObjectsOfType(typeof(HealthBarText))))
    {
        TextMeshProUGUI text = ((Component)hud).GetComponent<TextMeshProUGUI>();
        Console.WriteLine($"{text.gameObject.name}: \"{text.text}\" #{ColorUtility.ToHtmlStringRGB(text.color)}");
    }
}

void List()
{
    // menu != null sits in the loop condition so that a failed open skips the widgets and prints
    // only the closing line.
    for (int i = 0; menu != null && i < menu.transform.childCount; i++)
    {
        GameObject widget = menu.transform.GetChild(i).gameObject;
        // A widget is shown by the first control it carries, checked in the order slider, toggle,
        // button; a plain text widget gets no suffix.
        string value = widget.GetComponent<Slider>() is Slider slider ? $" [slider {slider.value:0.###}]"
                     : widget.GetComponent<Toggle>() is Toggle toggle ? $" [toggle {(toggle.isOn ? "on" : "off")}]"
                     : widget.GetComponent<Button>() != null ? " [button]" : "";
        Console.WriteLine($"{i}: {widget.GetComponent<TextMeshProUGUI>().text}{value}");
    }
    // Prints an empty line after a listed menu, to separate it from the next output.
    Console.WriteLine(menu == null ? "no such menu" : "");
}

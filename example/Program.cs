// The host: plays the mod loader's and the game's part for the plug-in, and no more. It loads the
// plug-in as the mod loader does, then each line read is one thing the player or the game does,
// followed by one frame, after which it prints the HUD's messages and every demister's state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using WispToggle;

// AddComponent runs the plug-in's Awake and OnEnable at once, so it is set up before any line is
// read; its settings file is looked for under BepInEx/config in the working folder.
new GameObject("BepInEx_Manager").AddComponent<Plugin>();
// Holds every demister built here, in creation order, so each one's state can be printed after
// every frame.
List<Demister> apparus = new List<Demister>();
string ligne;
while ((ligne = System.Console.ReadLine()) != null)
{
    // Repeated spaces are dropped, so "press   j" reads like "press j". The rest of the line is
    // joined back into suite, which is empty when only the command word was typed. An empty line
    // gives no first word and falls to the usage text.
    string[] mots = ligne.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    string suite = string.Join(" ", mots.Skip(1));
    switch (mots.FirstOrDefault())
    {
        case "player" when suite == "":
            GameObject joueur = new GameObject("Player");
            Player.m_localPlayer = joueur.AddComponent<Player>();
            Chat.instance = joueur.AddComponent<Chat>();
            MessageHud.instance = joueur.AddComponent<MessageHud>();
            break;
        // "wisp" alone builds a wisp owned by this player; "wisp other" builds one that the
        // network view reports as owned elsewhere.
        case "wisp" when suite == "" || suite == "other":
            apparus.Add(Demister.Construire("demister_ball(Clone)", suite == ""));
            break;
        case "torch" when suite == "":
            apparus.Add(Demister.Construire("piece_groundtorch_mist(Clone)", true));
            break;
        case "destroy" when suite == "":
            // Picks the most recently built wisp that is still listed. It is removed from the list
            // before its root is destroyed, because reading gameObject on a destroyed component
            // throws, and the print loop below would hit it.
            Demister boule = apparus.LastOrDefault(d => d.transform.parent.name == "demister_ball(Clone)");
            if (boule != null)
            {
                apparus.Remove(boule);
                UnityEngine.Object.Destroy(boule.transform.parent.gameObject);
            }
            break;
        // Case is ignored, so "j" works. IsDefined rejects numeric text such as "99", which parses
        // but names no key. The key only counts during the frame that follows.
        case "press" when Enum.TryParse(suite, true, out KeyCode touche) && Enum.IsDefined(touche):
            Moteur.Appuyer(touche);
            break;
        case "open" when suite == "chat":
            // Without a "player" line no chat exists, and nothing is set.
            Chat.instance?.m_focus = true;
            break;
        case "open" when suite == "console":
            global::Console.m_visible = true;
            break;
        case "open" when suite == "textinput":
            TextInput.m_visible = true;
            break;
        case "open" when suite == "inventory":
            InventoryGui.m_visible = true;
            break;
        case "open" when suite == "menu":
            Menu.m_visible = true;
            break;
        case "close" when suite == "":
            Chat.instance?.m_focus = false;
            // Clears every blocker at once, whichever one was opened.
            global::Console.m_visible = TextInput.m_visible = InventoryGui.m_visible = Menu.m_visible = false;
            break;
        case "lang" when suite != "":
            Localization.instance.SetLanguage(suite);
            break;
        default:
            // A bad line prints the usage, and continue skips the frame, so nothing else happens.
            System.Console.WriteLine("usage: player | wisp [other] | torch | destroy | press KEY | " +
                "open chat|console|textinput|inventory|menu | close | lang NAME");
            continue;
    }

    // Every accepted line is followed by exactly one frame; a pressed key is seen there and then
    // forgotten.
    Moteur.Image();
    MessageHud.instance?.m_messages.ForEach(System.Console.WriteLine);
    // Cleared after printing, so each message appears only once.
    MessageHud.instance?.m_messages.Clear();
    foreach (Demister d in apparus)
    {
        Transform racine = d.transform.parent;
        // The invariant culture prints 1.5 with a dot on any machine. Every light built by
        // Construire carries a LightFlicker.
        string lumieres = string.Join(", ", racine.GetComponentsInChildren<Light>(true).Select(l =>
            l.intensity.ToString(CultureInfo.InvariantCulture) + " (flicker " + (l.GetComponent<LightFlicker>().enabled ? "on)" : "off)")));
        // With default settings, a fresh own wisp prints "demister_ball(Clone) mine: lights 1
        // (flicker on), renderers on, mist clearing on".
        System.Console.WriteLine(racine.name + (racine.GetComponent<ZNetView>().IsOwner() ? " mine" : " other") +
            ": lights " + lumieres +
            ", renderers " + (racine.GetComponentsInChildren<Renderer>(true).All(r => r.enabled) ? "on" : "off") +
            ", mist clearing " + (d.m_forceField.enabled ? "on" : "off"));
    }
}

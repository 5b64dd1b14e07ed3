/*
 * Drives the plug-in through the engine and game classes as a player would. Each test loads it
 * with Charger, builds demisters, runs frames with or without a key pressed, and compares the
 * short text that Etat makes of a demister. The plug-in, the engine and the game keep their state
 * in statics, so the constructor resets all of them and points the settings folder at a fresh
 * temporary folder before any plug-in exists.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;
using WispToggle;
using Xunit;

// The plug-in is joined as the host joins it; its state is static, so each test starts clean.
public class Tests
{
    /// <summary>
    /// A new folder for each test instance, so settings files written by one test are never read by
    /// another.
    /// </summary>
    private readonly string dossier = Directory.CreateTempSubdirectory().FullName;

    public Tests()
    {
        Moteur.Vider();
        Boules.Toutes.Clear();
        Localization.m_instance = null;
        global::Console.m_visible = TextInput.m_visible = InventoryGui.m_visible = Menu.m_visible = false;
        // The field is found by name; if it is renamed, GetField returns null and every test fails
        // here.
        typeof(Traductions).GetField("jeuPret", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        // This must come before any plug-in is added, because BaseUnityPlugin's constructor builds
        // the file path from Dossier.
        ConfigFile.Dossier = dossier;
    }

    /// <summary>
    /// This matches the path that BaseUnityPlugin builds: folder, then GUID, then ".cfg".
    /// </summary>
    private string Fichier => Path.Combine(dossier, Plugin.PluginGUID + ".cfg");
    private static List<string> Messages => MessageHud.instance.m_messages;

    // The plug-in as the mod loader adds it, with these settings in its file, then the local player.
    private void Charger(params string[] reglages)
    {
        // With no settings, no file is written, and the plug-in binds its defaults. Given settings
        // go under a [General] header, so "ToggleKey = K" is stored as General.ToggleKey.
        if (reglages.Length > 0)
        {
            File.WriteAllLines(Fichier, reglages.Prepend("[General]"));
        }
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        GameObject joueur = new GameObject("Player");
        Player.m_localPlayer = joueur.AddComponent<Player>();
        Chat.instance = joueur.AddComponent<Chat>();
        MessageHud.instance = joueur.AddComponent<MessageHud>();
    }

    private static Demister Boule(bool mienne = true) => Demister.Construire("demister_ball(Clone)", mienne);

    /// <summary>
    /// KeyCode.None stands for a frame without a key; it is cleared again at the end of the frame.
    /// </summary>
    private static void Image(KeyCode touche = KeyCode.None)
    {
        Moteur.Appuyer(touche);
        Moteur.Image();
    }

    // What the player sees: each light's intensity, ~ for a running flicker and - for a stopped one,
    // then the renderers, then "clearing" while the force field is on.
    private static string Etat(Demister boule)
    {
        // Example: a wisp with one light at 1 and its flicker running, renderers on and field on
        // gives "1~ shown clearing". A light with no LightFlicker gets no mark.
        Transform racine = boule.transform.parent;
        IEnumerable<string> lumieres = racine.GetComponentsInChildren<Light>(true).Select(l =>
            l.intensity.ToString(CultureInfo.InvariantCulture) + (l.GetComponent<LightFlicker>() is LightFlicker f ? (f.enabled ? "~" : "-") : ""));
        return string.Join(" ", lumieres) + (racine.GetComponentsInChildren<Renderer>(true).All(r => r.enabled) ? " shown" : " hidden") +
            (boule.m_forceField.enabled ? " clearing" : "");
    }

    [Fact]
    public void LoadingWritesTheDefaultsThenReadsTheFile()
    {
        Charger();
        Assert.Equal(new[] { "ToggleKey = J", "StartHidden = false", "OtherPlayersWisps = true", "AlsoStopMistClearing = false" },
            File.ReadAllLines(Fichier).Where(l => l.Contains(" = ")));

        // Destroys the first plug-in and player, so only the second plug-in sees the frames that
        // follow. The file is then replaced with just two settings; the rest fall back to their
        // defaults.
        Moteur.Vider();
        Charger("StartHidden = true", "ToggleKey = K");
        Demister boule = Boule();
        Image();
        // StartHidden takes effect on the first frame, and then J no longer toggles, only K does.
        Assert.Equal("0- hidden clearing", Etat(boule));
        Image(KeyCode.J);
        Assert.Equal("0- hidden clearing", Etat(boule));
        Image(KeyCode.K);
        Assert.Equal("1~ shown clearing", Etat(boule));
    }

    [Fact]
    public void TheKeyDimsAndRestoresEveryLight()
    {
        Charger();
        Demister boule = Boule();
        // This added light has no flicker and an intensity of 3. It must come back to 3, not 1, so
        // each light is restored to its own value.
        GameObject seconde = new GameObject("Light2");
        seconde.transform.SetParent(boule.transform.parent);
        seconde.AddComponent<Light>().intensity = 3f;
        Image();
        Assert.Equal("1~ 3 shown clearing", Etat(boule));

        Image(KeyCode.J);
        Assert.Equal("0- 0 hidden clearing", Etat(boule));
        Assert.Equal(new[] { "TopLeft: Wisplight: glow off" }, Messages);
        Image(KeyCode.J);
        Assert.Equal("1~ 3 shown clearing", Etat(boule));
        Assert.Equal("TopLeft: Wisplight: glow on", Messages.Last());
    }

    [Theory]
    [InlineData("no player")]
    [InlineData("chat")]
    [InlineData("console")]
    [InlineData("textinput")]
    [InlineData("inventory")]
    [InlineData("menu")]
    public void NothingTogglesWhileTheKeyIsBlocked(string cause)
    {
        Charger();
        Demister boule = Boule();
        // Each case turns on exactly one blocker and clears the rest. J must then change nothing
        // and show no message.
        Player.m_localPlayer = cause == "no player" ? null : Player.m_localPlayer;
        Chat.instance.m_focus = cause == "chat";
        global::Console.m_visible = cause == "console";
        TextInput.m_visible = cause == "textinput";
        InventoryGui.m_visible = cause == "inventory";
        Menu.m_visible = cause == "menu";
        Image(KeyCode.J);
        Assert.Equal("1~ shown clearing", Etat(boule));
        Assert.Empty(Messages);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void OtherPlayersWispsFollowTheirSetting(bool autres)
    {
        // "False" and "True" still parse, because bool.TryParse ignores case.
        Charger("OtherPlayersWisps = " + autres);
        Demister mienne = Boule(), autre = Boule(false);
        Image(KeyCode.J);
        Assert.Equal("0- hidden clearing", Etat(mienne));
        Assert.Equal(autres ? "0- hidden clearing" : "1~ shown clearing", Etat(autre));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void MistClearingStopsOnlyForTheOwnWispWhenSet(bool arret)
    {
        // Only the own wisp loses its field, and a second press restores it. Another player's wisp
        // keeps clearing either way.
        Charger("AlsoStopMistClearing = " + arret);
        Demister mienne = Boule(), autre = Boule(false);
        Image(KeyCode.J);
        Assert.Equal(arret ? "0- hidden" : "0- hidden clearing", Etat(mienne));
        Assert.Equal("0- hidden clearing", Etat(autre));
        Image(KeyCode.J);
        Assert.Equal("1~ shown clearing", Etat(mienne));
    }

    [Fact]
    public void OnlyWispsAreRegisteredAsTheyComeAndGo()
    {
        Charger();
        // The torch is a demister but not a wisp, so it stays shown. A wisp built while hidden is
        // hidden on the next frame. Destroying the first wisp must not break the next toggle.
        Demister torche = Demister.Construire("piece_groundtorch_mist(Clone)", true), boule = Boule();
        Image(KeyCode.J);
        Assert.Equal("1~ shown clearing", Etat(torche));
        Demister nouvelle = Boule();
        Image();
        Assert.Equal("0- hidden clearing", Etat(nouvelle));

        Object.Destroy(boule.transform.parent.gameObject);
        Image(KeyCode.J);
        Assert.Equal("1~ shown clearing", Etat(nouvelle));
    }

    [Fact]
    public void MessagesUseTheSavedLanguageThenTheGames()
    {
        Charger();
        // Before the game's Localization exists, the saved preference decides the language, and
        // the plug-in must not create it. Afterwards the game's choice wins: SetLanguage saved
        // French, so the preference is set back to German to show that the instance, not the
        // preference, is read.
        PlayerPrefs.SetString("language", "German");
        Image(KeyCode.J);
        Assert.Null(Localization.m_instance);
        Localization.instance.SetLanguage("French");
        PlayerPrefs.SetString("language", "German");
        Image(KeyCode.J);
        Assert.Equal(new[] { "TopLeft: Irrlicht: Leuchten aus", "TopLeft: Feu follet : lumière allumée" }, Messages);
    }

    [Theory]
    [InlineData("eteint", "Klingon", "Wisplight: glow off")]
    [InlineData("allume", "Abenaki", "Wisplight: glow on")]
    [InlineData("inconnu", "French", "inconnu")]
    public void TextsFallBackOnEnglishThenOnTheKey(string cle, string langue, string attendu)
    {
        // An unknown language falls back to English; an unknown key comes back unchanged.
        Assert.Equal(attendu, Traductions.Texte(cle, langue));
    }

    [Fact]
    public void FormatUsesTheLanguagesCulture()
    {
        Assert.Equal("1,5", Traductions.Format("{0:N1}", "French", new object[] { 1.5 }));
        Assert.Equal("1,234.5", Traductions.Format("{0:N1}", "Klingon", new object[] { 1234.5 }));
        // With null arguments the format text is returned unchanged.
        Assert.Equal("{0}", Traductions.Format("{0}", "French", null));
    }
}

// Stand-in for the game: only the classes and members that the plug-in, the host and the tests
// use, in the global namespace as the game has them. No gameplay: the host sets what they answer.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Demister : MonoBehaviour
{
    public ParticleSystemForceField m_forceField;

    // Kept a real method, so that it can be patched.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnEnable()
    {
    }

    // Stand-in only: builds a demister as the game's prefabs are: a root with a network view, and
    // under it, as siblings, the Demister with its force field, a flickering Light and a Renderer.
    public static Demister Construire(string racine, bool mienne)
    {
        ZNetView vue = new GameObject(racine).AddComponent<ZNetView>();
        vue.m_proprietaire = mienne;
        GameObject lumiere = Enfant(vue, "Light");
        lumiere.AddComponent<Light>();
        lumiere.AddComponent<LightFlicker>();
        Enfant(vue, "Renderer").AddComponent<Renderer>();
        GameObject demister = Enfant(vue, "Demister");
        ParticleSystemForceField champ = demister.AddComponent<ParticleSystemForceField>();
        Demister boule = demister.AddComponent<Demister>();
        boule.m_forceField = champ;
        return boule;
    }

    private static GameObject Enfant(ZNetView vue, string nom)
    {
        GameObject enfant = new GameObject(nom);
        enfant.transform.SetParent(vue.transform);
        return enfant;
    }
}

public class ZNetView : MonoBehaviour
{
    public bool m_valide = true;
    public bool m_proprietaire;

    public bool IsValid() => m_valide;
    public bool IsOwner() => m_proprietaire;
}

// Sets its Light back to the intensity it had when the flicker woke, on every frame.
public class LightFlicker : MonoBehaviour
{
    private Light lumiere;
    private float intensite;

    private void Awake()
    {
        lumiere = GetComponent<Light>();
        intensite = lumiere.intensity;
    }

    private void Update() => lumiere.intensity = intensite;
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    public bool m_focus;

    public bool HasFocus() => m_focus;
}

public class Console : MonoBehaviour
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public class TextInput : MonoBehaviour
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public class InventoryGui : MonoBehaviour
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public class Menu : MonoBehaviour
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
    }

    public static MessageHud instance;
    // What was shown, as "position: text", until the host or a test clears it.
    public readonly List<string> m_messages = new List<string>();

    public void ShowMessage(MessageType type, string text) => m_messages.Add(type + ": " + text);
}

public class Localization
{
    public static Localization m_instance;

    // Created where absent, with the language saved under the preference, English where none is.
    public static Localization instance => m_instance ?? (m_instance = new Localization());

    private string langue = PlayerPrefs.GetString("language", "English");

    public string GetSelectedLanguage() => langue;

    public void SetLanguage(string language)
    {
        langue = language;
        PlayerPrefs.SetString("language", language);
    }
}

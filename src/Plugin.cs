/*
 * Hides the glow of wisps on a key press, as a BepInEx plugin. A Harmony postfix on
 * Demister.OnEnable adds each demister whose parent net view is named like "demister_ball" to
 * Boules.Toutes. Every frame, Update calls Boules.Appliquer, which brings each registered wisp to
 * the shared static Hidden state and skips wisps already in that state. A key press flips Hidden,
 * forces a full reapply and shows a message. Awake binds the config before patching, because
 * Appliquer reads those entries.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;

namespace WispToggle
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGUID = "com.Obmevan.wisptoggle";
        public const string PluginName = "On/Off WispToggle";
        public const string PluginVersion = "1.1.1";

        /// <summary>
        /// Static so that Boules and the patch can read the settings without a plugin instance.
        /// </summary>
        internal static ConfigEntry<KeyboardShortcut> ToggleKey;
        internal static ConfigEntry<bool> StartHidden;
        internal static ConfigEntry<bool> OtherPlayersWisps;
        internal static ConfigEntry<bool> AlsoStopMistClearing;

        // Current state of the toggle, kept in memory rather than written back to the config file.
        internal static bool Hidden;

        private void Awake()
        {
            ToggleKey = Config.Bind("General", "ToggleKey", new KeyboardShortcut(KeyCode.J),
                "Switches the wisp's glow off and on.");
            StartHidden = Config.Bind("General", "StartHidden", false,
                "Start the game with the wisp's glow switched off.");
            OtherPlayersWisps = Config.Bind("General", "OtherPlayersWisps", true,
                "Also switch off the glow of the other players' wisps on your screen " +
                "(they still see them).");
            AlsoStopMistClearing = Config.Bind("General", "AlsoStopMistClearing", false,
                "Also stop your wisp from clearing the mist while its glow is off.");

            // Set before PatchAll, so the first wisps to register already get the starting state.
            Hidden = StartHidden.Value;
            new Harmony(PluginGUID).PatchAll();
        }

        private void Update()
        {
            // Wisps registered since the last frame get the current state.
            if (Boules.Toutes.Count > 0)
            {
                // Not forced, so each frame only wisps that are new or whose wanted state changed
                // are touched; the call also drops destroyed wisps.
                Boules.Appliquer(false);
            }

            // IsDown is true only on the frame the shortcut is pressed, so holding the key toggles
            // once.
            if (!ToggleKey.Value.IsDown() || Player.m_localPlayer == null)
            {
                return;
            }
            // Typing into chat (or the dev console) must never flip the glow.
            if (Chat.instance != null && Chat.instance.HasFocus())
            {
                return;
            }
            // Any of these screens being open blocks the toggle.
            if (Console.IsVisible() || TextInput.IsVisible() || InventoryGui.IsVisible() || Menu.IsVisible())
            {
                return;
            }

            Hidden = !Hidden;
            // Force reapplies every wisp, even one whose recorded state already matches the new
            // one.
            Boules.Appliquer(force: true);

            MessageHud.instance?.ShowMessage(MessageHud.MessageType.TopLeft,
                Traductions.Texte(Hidden ? "eteint" : "allume"));
        }
    }

    // The wisps seen so far, and how their glow is switched off or back on.
    internal static class Boules
    {
        /// <summary>
        /// A set, so a wisp enabled again is not registered twice.
        /// </summary>
        internal static readonly HashSet<Demister> Toutes = new HashSet<Demister>();

        /// <summary>
        /// Last state applied to each wisp, compared against the wanted state to skip unchanged
        /// wisps.
        /// </summary>
        private static readonly Dictionary<Demister, bool> EtatApplique = new Dictionary<Demister, bool>();
        /// <summary>
        /// Original intensity of each hidden light; an entry exists only while that light is
        /// hidden.
        /// </summary>
        private static readonly Dictionary<Light, float> Intensites = new Dictionary<Light, float>();

        internal static void Appliquer(bool force = false)
        {
            // Destroyed Unity objects compare equal to null, so wisps that are gone leave the set
            // before the loop.
            Toutes.RemoveWhere(b => b == null);

            foreach (Demister boule in Toutes)
            {
                // Example: with Hidden true, OtherPlayersWisps false and another player's wisp,
                // doitMasquer is false and that wisp stays lit.
                bool doitMasquer = Plugin.Hidden && (Plugin.OtherPlayersWisps.Value || EstLaMienne(boule));
                if (!force && EtatApplique.TryGetValue(boule, out bool dejaAppliquee) && dejaAppliquee == doitMasquer)
                {
                    continue;
                }
                EtatApplique[boule] = doitMasquer;

                // Searching from the net view's object reaches lights and renderers outside the
                // Demister's own children; without a net view the Demister itself is the root.
                Transform racine = boule.GetComponentInParent<ZNetView>()?.transform ?? boule.transform;

                // Passing true includes inactive children, so lights turned on later are covered
                // too.
                foreach (Light light in racine.GetComponentsInChildren<Light>(true))
                {
                    foreach (LightFlicker flicker in light.GetComponents<LightFlicker>())
                    {
                        flicker.enabled = !doitMasquer;
                    }
                    if (doitMasquer)
                    {
                        // Remember the intensity so that it can be restored later.
                        if (!Intensites.ContainsKey(light))
                        {
                            Intensites[light] = light.intensity;
                        }
                        light.intensity = 0f;
                    }
                    else if (Intensites.TryGetValue(light, out float intensite))
                    {
                        light.intensity = intensite;
                        Intensites.Remove(light);
                    }
                }

                foreach (Renderer renderer in racine.GetComponentsInChildren<Renderer>(true))
                {
                    renderer.enabled = !doitMasquer;
                }

                // Mist clearing is changed only for the local player's own wisp.
                if (boule.m_forceField != null && EstLaMienne(boule))
                {
                    // The field stays on unless the wisp is hidden and the option is set; example:
                    // hidden with the option false gives true.
                    boule.m_forceField.enabled = !doitMasquer || !Plugin.AlsoStopMistClearing.Value;
                }
            }
        }

        /// <summary>
        /// A wisp with no net view, or an invalid one, counts as the local player's own.
        /// </summary>
        private static bool EstLaMienne(Demister boule)
        {
            ZNetView nv = boule.GetComponentInParent<ZNetView>();
            return nv == null || !nv.IsValid() || nv.IsOwner();
        }
    }

    [HarmonyPatch(typeof(Demister), "OnEnable")]
    internal static class Demister_OnEnable_Patch
    {
        private static void Postfix(Demister __instance)
        {
            ZNetView nv = __instance.GetComponentInParent<ZNetView>();
            // Only the wisp's ball, not other demisters.
            if (nv != null && nv.name.ToLowerInvariant().Contains("demister_ball"))
            {
                Boules.Toutes.Add(__instance);
            }
        }
    }
}

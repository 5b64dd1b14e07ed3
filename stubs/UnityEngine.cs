// Stand-in for the Unity engine: only what the plug-in, the host and the tests call. Objects,
// components and a transform tree, the engine's null rule for destroyed objects, key presses,
// player preferences kept in memory, and frames run on demand by Moteur.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool detruit;

        public virtual string name { get; set; }

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b) =>
            a is null || b is null ? (a is null || a.detruit) && (b is null || b.detruit) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object autre && this == autre;
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object o)
        {
            if (o is GameObject objet)
            {
                Moteur.Objets.Remove(objet);
                objet.Composants.ToList().ForEach(Destroy);
                objet.transform.Enfants.ToList().ForEach(t => Destroy(t.gameObject));
                objet.transform.SetParent(null);
            }
            else if (o is Component composant)
            {
                composant.gameObject.Composants.Remove(composant);
            }
            o.detruit = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Composants = new List<Component>();
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Moteur.Objets.Add(this);
        }

        // A MonoBehaviour gets Awake, then OnEnable, as soon as it is added.
        public T AddComponent<T>() where T : Component, new()
        {
            T composant = new T { gameObject = this };
            Composants.Add(composant);
            if (composant is MonoBehaviour mono)
            {
                Moteur.Appeler(mono, "Awake");
                Moteur.Appeler(mono, "OnEnable");
            }
            return composant;
        }
    }

    public class Component : Object
    {
        private GameObject objet;

        // As in the engine, a destroyed component can no longer be used.
        public GameObject gameObject
        {
            get => detruit ? throw new System.InvalidOperationException(GetType().Name + " has been destroyed.") : objet;
            internal set => objet = value;
        }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();
        public T[] GetComponents<T>() => gameObject.Composants.OfType<T>().ToArray();

        // The component itself, then its parents.
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T trouve = t.GetComponent<T>();
                if (trouve != null)
                {
                    return trouve;
                }
            }
            return default;
        }

        // The component itself and every descendant.
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            GetComponents<T>().Concat(transform.Enfants.SelectMany(t => t.GetComponentsInChildren<T>(includeInactive))).ToArray();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> Enfants = new List<Transform>();
        public Transform parent { get; private set; }

        public void SetParent(Transform nouveau)
        {
            parent?.Enfants.Remove(this);
            parent = nouveau;
            nouveau?.Enfants.Add(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class ParticleSystemForceField : Behaviour
    {
    }

    public enum KeyCode
    {
        None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Moteur.Appuyees.Contains(key);
    }

    // Kept in memory for the life of the program.
    public static class PlayerPrefs
    {
        internal static readonly Dictionary<string, string> Valeurs = new Dictionary<string, string>();

        public static string GetString(string key, string defaultValue) =>
            Valeurs.TryGetValue(key, out string valeur) ? valeur : defaultValue;
        public static void SetString(string key, string value) => Valeurs[key] = value;
    }

    // Stand-in only: runs frames and presses keys for the host and the tests.
    public static class Moteur
    {
        internal static readonly List<GameObject> Objets = new List<GameObject>();
        internal static readonly HashSet<KeyCode> Appuyees = new HashSet<KeyCode>();

        // The key counts as pressed in the next frame.
        public static void Appuyer(KeyCode key) => Appuyees.Add(key);

        // Sends Update to every enabled MonoBehaviour, then forgets the keys pressed.
        public static void Image()
        {
            foreach (MonoBehaviour mono in Objets.SelectMany(o => o.Composants.OfType<MonoBehaviour>()).ToList())
            {
                if (mono.enabled && !mono.detruit)
                {
                    Appeler(mono, "Update");
                }
            }
            Appuyees.Clear();
        }

        // Destroys every object and forgets the keys and the preferences.
        public static void Vider()
        {
            Objets.ToList().ForEach(Object.Destroy);
            Appuyees.Clear();
            PlayerPrefs.Valeurs.Clear();
        }

        internal static void Appeler(MonoBehaviour mono, string methode) =>
            mono.GetType().GetMethod(methode, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null)
                ?.Invoke(mono, null);
    }
}

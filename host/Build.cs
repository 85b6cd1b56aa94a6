// The host's scene building: objects made from the game's classes, their serialized references set as a
// scene's inspector would set them. A reference that the scene doesn't set by hand points at a child
// named after the field, made with the field's type (or at the scene's one object of that game type).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

static class Build
{
    /// <summary>The game components made so far in the scene being built, by type: a reference of such a type points at the one made.</summary>
    public static readonly Dictionary<Type, Component> Shared = new Dictionary<Type, Component>();
    static readonly Assembly game = typeof(Game).Assembly;
    const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>A plain object under <paramref name="parent"/> with these components, wired.</summary>
    public static GameObject Node(string name, Transform parent, params Type[] components)
    {
        var go = Bare(name, parent, components);
        foreach (var type in components) Wire(go.GetComponent(type));
        return go;
    }

    /// <summary>An object with these components, not wired yet: others can point at it before <see cref="Wire"/>.</summary>
    public static GameObject Bare(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name, parent is RectTransform || parent == null && components.Any(t => t.Assembly == game));
        if (parent != null) go.transform.SetParent(parent, false);
        foreach (var type in components)
        {
            var c = go.GetComponent(type) ?? go.AddComponent(type);
            if (type.Assembly == game && !Shared.ContainsKey(type)) Shared[type] = c;
        }
        return go;
    }


    public static T Make<T>(string name, Transform parent = null) where T : Component => Node(name, parent, typeof(T)).GetComponent<T>();
    public static T Make<T>(Transform parent) where T : Component => Make<T>(typeof(T).Name, parent);

    /// <summary>A prefab (kept out of the scenes) with component <typeparamref name="T"/>, wired.</summary>
    public static T Prefab<T>(string name = null) where T : Component => (T)Prefab(typeof(T), name ?? typeof(T).Name);
    public static Component Prefab(Type type, string name)
    {
        var root = GameObject.Asset(name, true);
        var saved = new Dictionary<Type, Component>(Shared);
        Shared.Clear();
        var c = root.GetComponent(type) ?? root.AddComponent(type);
        Wire(c);
        Shared.Clear();
        foreach (var p in saved) Shared[p.Key] = p.Value;
        return c;
    }

    public static void Set(object target, string field, object value) => FieldOf(target.GetType(), field).SetValue(target, value);
    public static T Get<T>(object target, string field) => (T)FieldOf(target.GetType(), field).GetValue(target);
    static FieldInfo FieldOf(Type type, string name)
    {
        for (var t = type; t != null; t = t.BaseType)
        {
            var f = t.GetField(name, Instance | BindingFlags.DeclaredOnly);
            if (f != null) return f;
        }
        throw new ArgumentException(type.Name + " has no field " + name);
    }

    /// <summary>Sets every null serialized reference of a game component.</summary>
    public static void Wire(Component c)
    {
        var type = c.GetType();
        if (type.Assembly != game) return;
        if (!Shared.ContainsKey(type)) Shared[type] = c;
        for (var t = type; t != null && t.Assembly == game; t = t.BaseType)
            foreach (var f in t.GetFields(Instance | BindingFlags.DeclaredOnly))
            {
                if (f.IsInitOnly || f.IsStatic || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(c) != null) continue;
                var value = Reference(f.FieldType, f.Name, c.transform);
                if (value != null) f.SetValue(c, value);
            }
    }

    static object Reference(Type type, string name, Transform owner)
    {
        if ((typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject)) && (name.Contains("emplate") || name.Contains("refab")))
            return type == typeof(GameObject) ? Prefab(typeof(Transform), name).gameObject : Prefab(type, name);
        if (type == typeof(GameObject)) return Node(name, owner).gameObject;
        if (type == typeof(Transform) || type == typeof(RectTransform)) return Node(name, owner).transform;
        if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
        {
            if (type.Assembly == game && Shared.TryGetValue(type, out var shared)) return shared;
            return Node(name, owner, type).GetComponent(type);
        }
        if (type == typeof(Sprite)) return new Sprite { name = name };
        if (type == typeof(AudioClip)) return new AudioClip { name = name };
        if (type == typeof(Material)) return new Material((Shader)null) { name = name };
        if (typeof(ScriptableObject).IsAssignableFrom(type)) return Activator.CreateInstance(type, true);
        if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
        return null;
    }

    /// <summary>The animation events of a page or popup: closing and hiding end the clip by calling back.</summary>
    public static void Animate(GameObject root)
    {
        foreach (var page in root.GetComponentsInChildren<Page>(true)) page.GetComponent<Animator>().OnTrigger("close", "ImmediateClose");
        foreach (var popup in root.GetComponentsInChildren<Popup>(true)) popup.GetComponent<Animator>().OnTrigger("hide", "ImmediateHide");
    }
}

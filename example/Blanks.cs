// The art pass of the scene: every serialized reference the scene builder left empty gets a blank
// object of its type named after the field, as a scene whose art was stripped would still hold one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class Blanks
{
    const BindingFlags InstanceFields = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;

    /// <summary>Fields that must stay empty because the game treats null as "off" (Type.field).</summary>
    static readonly HashSet<string> keepEmpty = new HashSet<string>
    {
        "HtrDebug.trailOverride",
        "HtrTrailer.colorSchemeCollection",
    };

    /// <summary>
    /// Fills the game's components under the given roots (blanks are engine objects only, so they
    /// need no filling of their own).
    /// </summary>
    public static void Fill(IEnumerable<GameObject> roots)
    {
        foreach (var root in roots)
            foreach (var c in root.GetComponentsInChildren<Component>(true))
                if (c != null && IsGameType(c.GetType()))
                    FillObject(c, c.GetType(), c, 0);
    }

    static bool IsGameType(Type t)
    {
        return typeof(MonoBehaviour).IsAssignableFrom(t) && IsGameAssembly(t);
    }

    static bool IsGameAssembly(Type t)
    {
        return t.Assembly == typeof(HtrGame).Assembly && !(t.Namespace ?? "").StartsWith("UnityEngine");
    }

    /// <summary>Fills one object's serialized fields; returns the blank objects made for it.</summary>
    static List<GameObject> FillObject(object target, Type type, Component owner, int depth)
    {
        var made = new List<GameObject>();
        for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
        {
            foreach (var f in t.GetFields(InstanceFields))
            {
                if (!IsSerialized(f) || keepEmpty.Contains(owner.GetType().Name + "." + f.Name))
                    continue;
                object value = f.GetValue(target);
                object filled = FillValue(value, f.FieldType, f.Name, owner, depth, made);
                if (!ReferenceEquals(filled, value) || f.FieldType.IsValueType)
                    f.SetValue(target, filled);
            }
        }
        return made;
    }

    static bool IsSerialized(FieldInfo f)
    {
        if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
            return false;
        if (f.IsDefined(typeof(HideInInspector), true))
            return false;
        if (typeof(Delegate).IsAssignableFrom(f.FieldType))
            return false;
        return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
    }

    static object FillValue(object value, Type type, string name, Component owner, int depth, List<GameObject> made)
    {
        if (type == typeof(string))
            return value ?? "";
        if (typeof(UnityEngine.Object).IsAssignableFrom(type))
        {
            var obj = value as UnityEngine.Object;
            return obj != null ? value : Blank(type, name, owner, made) ?? value;
        }
        if (type.IsArray)
        {
            var element = type.GetElementType();
            var array = value as Array ?? Array.CreateInstance(element, 0);
            if (IsPlainSerializable(element) && depth < 3)
                for (int i = 0; i < array.Length; i++)
                    array.SetValue(FillPlain(array.GetValue(i), element, owner, depth, made), i);
            return array;
        }
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            var list = (IList)(value ?? Activator.CreateInstance(type));
            var element = type.GetGenericArguments()[0];
            if (IsPlainSerializable(element) && depth < 3)
                for (int i = 0; i < list.Count; i++)
                    list[i] = FillPlain(list[i], element, owner, depth, made);
            return list;
        }
        if (type == typeof(AnimationCurve))
            return value ?? new AnimationCurve();
        if (IsPlainSerializable(type) && depth < 3)
            return FillPlain(value, type, owner, depth, made);
        return value;
    }

    /// <summary>[Serializable] classes and structs of the game (or of the engine's event types).</summary>
    static bool IsPlainSerializable(Type t)
    {
        return !t.IsPrimitive && !t.IsEnum && !typeof(UnityEngine.Object).IsAssignableFrom(t)
            && t.IsDefined(typeof(SerializableAttribute), false) && IsGameAssembly(t);
    }

    static object FillPlain(object value, Type type, Component owner, int depth, List<GameObject> made)
    {
        if (value == null)
        {
            if (type.GetConstructor(Type.EmptyTypes) == null && !type.IsValueType)
                return null;
            value = Activator.CreateInstance(type);
        }
        made.AddRange(FillObject(value, type, owner, depth + 1));
        return value;
    }

    /// <summary>A blank object of the field's type, named after the field; null if none can be made.</summary>
    static object Blank(Type type, string name, Component owner, List<GameObject> made)
    {
        if (type == typeof(GameObject))
        {
            var go = Child(name, owner);
            made.Add(go);
            return go;
        }
        if (typeof(Component).IsAssignableFrom(type))
        {
            // The game's own scripts are not art: a reference to one stays as the scene set it.
            if (type.IsAbstract || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour) || IsGameType(type))
                return null;
            var go = Child(name, owner);
            made.Add(go);
            if (type == typeof(Transform))
                return go.transform;
            if (type == typeof(RectTransform))
                return go.AddComponent<RectTransform>();
            // UI components sit on rect transforms, as the game casts their transforms.
            if (typeof(UnityEngine.UI.Graphic).IsAssignableFrom(type) || typeof(UnityEngine.UI.Selectable).IsAssignableFrom(type)
                || owner.transform is RectTransform)
                go.AddComponent<RectTransform>();
            return go.AddComponent(type);
        }
        UnityEngine.Object asset;
        if (type == typeof(Material))
            asset = new Material(Shader.Find("Standard"));
        else if (type == typeof(Texture2D) || type == typeof(Texture))
            asset = new Texture2D(1, 1);
        else if (type == typeof(Sprite))
            asset = new Sprite { texture = new Texture2D(1, 1) };
        else if (type.GetConstructor(Type.EmptyTypes) != null && !type.IsAbstract)
            asset = (UnityEngine.Object)Activator.CreateInstance(type);
        else
            return null;
        asset.name = name;
        return asset;
    }

    static GameObject Child(string name, Component owner)
    {
        var go = new GameObject(name);
        go.transform.SetParent(owner.transform, false);
        return go;
    }
}

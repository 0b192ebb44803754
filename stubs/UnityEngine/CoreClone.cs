// Stand-in for Unity's Object.Instantiate: deep copy of a GameObject tree (or an asset) that copies
// fields the way the engine serializes them and points references into the copied tree at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Assembly Engine = typeof(Object).Assembly;
        static readonly Dictionary<(Type, Type), List<FieldInfo>> fieldCache = new Dictionary<(Type, Type), List<FieldInfo>>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
                copy.NewIdentity();
                map[original] = copy;
                CopyFields(original, copy, map, typeof(Object), 0);
                copy.m_Name = original.name + "(Clone)";
                return copy;
            }

            var srcRoot = original as GameObject ?? ((Component)original).gameObject;
            var pairs = new List<(Component, Component)>();
            var root = CloneTree(srcRoot, map, pairs);
            root.m_Name = srcRoot.m_Name + "(Clone)";
            foreach (var (s, d) in pairs) CopyComponent(s, d, map);

            var st = srcRoot.transform;
            var t = root.transform;
            Vector3 wp = st.position; Quaternion wr = st.rotation;
            t.m_Parent = parent;
            parent?.m_Children.Add(t);
            if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
            else if (worldSpace || parent == null) { t.position = wp; t.rotation = wr; }
            else { t.m_LocalPosition = st.m_LocalPosition; t.m_LocalRotation = st.m_LocalRotation; }

            if (EngineHost.IsLive(root) && root.activeInHierarchy) EngineHost.ActivateTree(root, EngineHost.CollectTree(root));
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.m_Name) { tag = src.tag, layer = src.layer, hideFlags = src.hideFlags };
            go.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = go;
            if (src.transform is RectTransform) go.ReplaceWithRectTransform();
            foreach (var c in src.m_Components)
            {
                var d = c is Transform ? go.transform : go.AddComponentInternal(c.GetType(), false);
                map[c] = d;
                pairs.Add((c, d));
            }
            foreach (var ch in src.transform.m_Children)
            {
                var cg = CloneTree(ch.m_GameObject, map, pairs);
                cg.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(cg.transform);
            }
            return go;
        }

        static void CopyComponent(Component s, Component d, Dictionary<Object, Object> map)
        {
            if (s is Transform st)
            {
                var dt = (Transform)d;
                dt.m_LocalPosition = st.m_LocalPosition; dt.m_LocalRotation = st.m_LocalRotation; dt.m_LocalScale = st.m_LocalScale;
                if (s is RectTransform) CopyFields(s, d, map, typeof(Transform), 0);
                return;
            }
            if (s is Behaviour sb) ((Behaviour)d).m_Enabled = sb.m_Enabled;
            d.hideFlags = s.hideFlags;
            CopyFields(s, d, map, s is MonoBehaviour ? typeof(MonoBehaviour) : s is Behaviour ? typeof(Behaviour) : typeof(Component), 0);
        }

        /// Copies the fields declared below `stop` in src's type chain. Engine (stand-in) types copy every
        /// instance field; game types copy only what the engine serializes.
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, Type stop, int depth)
        {
            foreach (var f in Fields(src.GetType(), stop))
            {
                bool engine = f.DeclaringType.Assembly == Engine;
                f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map, engine, depth));
            }
        }

        static List<FieldInfo> Fields(Type type, Type stop)
        {
            if (fieldCache.TryGetValue((type, stop), out var cached)) return cached;
            var result = fieldCache[(type, stop)] = new List<FieldInfo>();
            for (var t = type; t != null && t != stop && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (var f in t.GetFields(Flags))
                {
                    if (f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
                    if (t.Assembly == Engine) { result.Add(f); continue; }
                    if (f.IsInitOnly) continue;
                    // Fields marked only with SerializeReference are skipped here, whereas Unity
                    // copies them, including interface and abstract field types.
                    if (!f.IsPublic && !HasAttribute(f, "SerializeField")) continue;
                    if (IsSerializable(f.FieldType)) result.Add(f);
                }
            return result;
        }

        static bool HasAttribute(MemberInfo m, string name)
        {
            foreach (var a in m.CustomAttributes) if (a.AttributeType.Name == name) return true;
            return false;
        }

        static bool IsSystem(Type t) => t.Assembly == typeof(object).Assembly || (t.Namespace ?? "").StartsWith("System");

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.Assembly == Engine) return !t.IsAbstract && !t.IsInterface;
            if (IsSystem(t) || t.IsAbstract || t.IsInterface) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static object CopyValue(object v, Type declared, Dictionary<Object, Object> map, bool engine, int depth)
        {
            if (v == null)
            {
                // The serializer never leaves serialized strings, arrays, lists or plain classes null.
                if (engine || depth > 6) return null;
                if (declared == typeof(string)) return "";
                if (declared.IsArray) return Array.CreateInstance(declared.GetElementType(), 0);
                if (typeof(Object).IsAssignableFrom(declared)) return null;
                return New(declared);
            }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v is Delegate del) return Rebind(del, map);
            if (v is Array arr)
            {
                var copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), t.GetElementType(), map, engine, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = t.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) list.Add(CopyValue(e, et, map, engine, depth + 1));
                return list;
            }
            if (v is IDictionary dict && engine)
            {
                var d = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in dict) d[e.Key] = CopyValue(e.Value, typeof(object), map, true, depth + 1);
                return d;
            }
            if (t.Assembly == Engine && t.IsValueType) return v;
            if (t.Assembly == Engine || (!IsSystem(t) && t.IsDefined(typeof(SerializableAttribute), false)))
            {
                var copy = New(t);
                CopyFields(v, copy, map, null, depth + 1);
                return copy;
            }
            return v;
        }

        // Parameterless constructor when there is one (so unserialized fields keep their initializers).
        static object New(Type t)
            => t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        static Delegate Rebind(Delegate del, Dictionary<Object, Object> map)
        {
            Delegate result = null;
            foreach (var d in del.GetInvocationList())
            {
                var nd = d.Target is Object o && map.TryGetValue(o, out var m) ? Delegate.CreateDelegate(d.GetType(), m, d.Method) : d;
                result = Delegate.Combine(result, nd);
            }
            return result;
        }
    }
}

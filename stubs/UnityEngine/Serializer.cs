// Stand-in for the part of Unity's serializer that the game relies on: a new component or
// ScriptableObject gets non-null serialized fields, and Instantiate copies serialized fields into the
// clone (deeply for [Serializable] data), remapping references to objects inside the cloned hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Serializer
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            // Unity also skips fields whose type it cannot serialize, such as a Dictionary. Here
            // every instance field is included if it is public or marked [SerializeField], is not
            // readonly or [NonSerialized], and is not a delegate.
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour)
                 && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Flags))
                    if (!f.IsInitOnly && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)
                        && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
                        yield return f;
        }

        static bool IsSerializableClass(Type t)
            => t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
               && t.IsSerializable && t.GetConstructor(Type.EmptyTypes) != null;

        internal static void FillDefaults(object target, int depth = 0)
        {
            if (depth > 7) return;
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                if (f.GetValue(target) != null) continue;
                Type t = f.FieldType;
                object value = null;
                if (t == typeof(string)) value = "";
                else if (t.IsArray && t.GetArrayRank() == 1) value = Array.CreateInstance(t.GetElementType(), 0);
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(t);
                else if (IsSerializableClass(t))
                {
                    value = Activator.CreateInstance(t);
                    FillDefaults(value, depth + 1);
                }
                if (value != null) f.SetValue(target, value);
            }
        }

        /// <summary>Copies the serialized state of a value for a clone; map turns originals into their clones.</summary>
        internal static object Copy(object value, Dictionary<object, object> map, int depth = 0)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out object clone) ? clone : o;
                case string _: return value;
                case UnityEventBase e: return e.CloneFor(map);
                case Array a:
                    Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) copy.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                    return copy;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || depth > 10) return value;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value) list.Add(Copy(item, map, depth + 1));
                return list;
            }
            if (t.IsValueType)
            {
                if (t.Namespace == "UnityEngine" || t.Namespace == "System") return value;
                object boxed = value;
                foreach (FieldInfo f in SerializedFields(t)) f.SetValue(boxed, Copy(f.GetValue(value), map, depth + 1));
                return boxed;
            }
            if (!t.IsSerializable) return null;
            object result = FormatterServices.GetUninitializedObject(t);
            t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(result, null);
            CopyFields(value, result, map, depth + 1);
            return result;
        }

        internal static void CopyFields(object from, object to, Dictionary<object, object> map, int depth = 0)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
            {
                object copy = Copy(f.GetValue(from), map, depth);
                // A public field whose class is not [Serializable] is set to null in the clone,
                // because Copy returns null for it. Unity leaves such a field at the value the
                // clone's own initializer gave it.
                if (copy != null || !f.FieldType.IsValueType) f.SetValue(to, copy);
            }
        }
    }

    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, (Vector3 pos, Quaternion rot)? at)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy;
                if (original is ScriptableObject so)
                {
                    copy = (ScriptableObject)Activator.CreateInstance(so.GetType());
                    Serializer.CopyFields(so, copy, new Dictionary<object, object>());
                    EngineLoop.assets.Add((ScriptableObject)copy);
                }
                else
                {
                    // Assets other than ScriptableObjects are copied shallowly. A cloned Texture2D
                    // therefore shares its pixel array with the original, unlike in Unity, where
                    // the copy is independent.
                    copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
                    copy.id = new Object().id;
                }
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject) { Messages.Send(copy, "Awake", null); Messages.Send(copy, "OnEnable", null); }
                return copy;
            }

            var map = new Dictionary<object, object>();
            EngineLoop.BeginBatch();
            try
            {
                GameObject root = CloneHierarchy(source, map);
                root.name = source.name + "(Clone)";
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component c && !(c is Transform)) Serializer.CopyFields(c, pair.Value, map);
                if (parent != null) root.transform.SetParent(parent, worldPositionStays);
                if (at.HasValue) { root.transform.position = at.Value.pos; root.transform.rotation = at.Value.rot; }
                foreach (var pair in map)
                    if (pair.Value is Component c && !(c is Transform)) EngineLoop.ComponentAdded(c);
                return (Object)map[original];
            }
            finally { EngineLoop.EndBatch(); }
        }

        static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            go.SetActive(false);
            go.tag = source.tag;
            go.layer = source.layer;
            map[source] = go;
            map[source.transform] = go.transform;
            Transform st = source.transform, t = go.transform;
            t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
            if (st is RectTransform sr && t is RectTransform r)
            {
                r.anchorMin = sr.anchorMin; r.anchorMax = sr.anchorMax; r.pivot = sr.pivot; r.sizeDelta = sr.sizeDelta;
            }
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType());
                copy.gameObject = go;
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in st.children)
                CloneHierarchy(child.gameObject, map).transform.SetParent(t, false);
            if (source.activeSelf) go.SetActive(true);
            return go;
        }
    }
}

// Stand-in for the Unity engine, which cannot be had here: scene objects, components and
// coroutines, with only the members that the game's scripts and its host call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        // Set once Destroy has taken effect; from then on the object compares equal to null.
        internal bool destroyed;

        public static bool operator ==(Object x, Object y)
        {
            return IsNull(x) ? IsNull(y) : !IsNull(y) && ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        /// <summary>
        /// Compares references only, so a destroyed object does not Equal null here, unlike Unity,
        /// whose Equals applies the same destroyed-means-null rule as ==.
        /// </summary>
        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        private static bool IsNull(Object obj)
        {
            return ReferenceEquals(obj, null) || obj.destroyed;
        }

        /// <summary>
        /// A new scene object with the original's tag, scale and active flag, and new components of
        /// the same types whose public and [SerializeField] fields are copied.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject clone = new GameObject(original.name + "(Clone)");
            clone.tag = original.tag;
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            clone.transform.localScale = original.transform.localScale;
            foreach (Component component in original.components)
            {
                if (component is Transform)
                {
                    continue;
                }
                Component copy = clone.AddComponentOfType(component.GetType());
                for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!field.IsDefined(typeof(NonSerializedAttribute)) && !field.IsInitOnly && (field.IsPublic || field.IsDefined(typeof(SerializeField))))
                        {
                            // Field values are assigned as they are, so a list or array field ends
                            // up shared by the original and the clone, unlike Unity, which gives
                            // the clone its own copy of serialized collections.
                            field.SetValue(copy, field.GetValue(component));
                        }
                    }
                }
            }
            clone.SetActive(original.activeSelf);
            return clone;
        }

        /// <summary>
        /// Takes effect at the end of the current frame or contact, as in Unity.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // A component passed here is ignored and stays on its object, unlike Unity, which
            // removes it.
            if (obj is GameObject gameObject)
            {
                Host.Destroy(gameObject);
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Host.objects.Where(o => o.activeSelf).SelectMany(o => o.components).OfType<T>().ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        public string tag = "Untagged";
        internal readonly List<Component> components = new List<Component>();

        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            transform = (Transform)AddComponentOfType(typeof(Transform));
            if (inScene)
            {
                Host.objects.Add(this);
            }
        }

        /// <summary>
        /// Deactivating stops the coroutines of the object's behaviours.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
            if (!value)
            {
                Host.StopCoroutines(this);
            }
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// A NetworkBehaviour brings its NetworkIdentity, as its RequireComponent does in Unity.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            if (typeof(NetworkBehaviour).IsAssignableFrom(typeof(T)) && GetComponent<NetworkIdentity>() == null)
            {
                AddComponentOfType(typeof(NetworkIdentity));
            }
            return (T)AddComponentOfType(typeof(T));
        }

        internal Component AddComponentOfType(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        /// <summary>
        /// The newest active scene object of that name.
        /// </summary>
        public static GameObject Find(string name)
        {
            return Host.objects.LastOrDefault(o => o.activeSelf && o.name == name);
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectsWithTag(tag).FirstOrDefault();
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Host.objects.Where(o => o.activeSelf && o.tag == tag).ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        /// <summary>
        /// The stand-in keeps no hierarchy of transforms, so an object has no children.
        /// </summary>
        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.components.OfType<T>().ToArray();
        }

        public bool CompareTag(string tag)
        {
            return gameObject.CompareTag(tag);
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Vector3 up => rotation * Vector3.up;
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Host.StartCoroutine(this, routine);
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal double resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}

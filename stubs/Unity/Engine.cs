// Stand-in for the Unity engine: game objects with their components and transforms, MonoBehaviour's
// messages (Awake, Start, Update) and coroutines, and the player loop that the host runs one frame at a
// time through Engine.RunFrame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// A new object with a fresh copy of each component: public fields are copied, listeners added at
        /// run time are not (the copy gets empty events), and Awake runs on the copy.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = new GameObject(original.name + "(Clone)");
            foreach (var component in original.components)
            {
                var clone = component is Transform ? copy.transform : copy.Attach((Component)Activator.CreateInstance(component.GetType()));
                foreach (var field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    var value = field.GetValue(component);
                    field.SetValue(clone, value is UnityEventBase ? Activator.CreateInstance(field.FieldType) : value);
                }
            }
            copy.transform.localPosition = position;
            foreach (var behaviour in copy.components.OfType<MonoBehaviour>())
            {
                behaviour.Send("Awake");
            }
            return copy;
        }

        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                Engine.Destroy(gameObject);
            }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset, destroyed;

        public GameObject(string name)
        {
            this.name = name;
            Attach(new RectTransform());
            Engine.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = Attach(new T());
            // A prefab is not in the scene and never runs its scripts.
            if (!isAsset && component is MonoBehaviour behaviour)
            {
                behaviour.Send("Awake");
            }
            return component;
        }

        internal T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>The components of this object and of its children, active ones only.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            Collect(transform, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform transform, List<T> found)
        {
            if (!transform.gameObject.activeSelf)
            {
                return;
            }
            found.AddRange(transform.gameObject.components.OfType<T>());
            foreach (var child in transform.children)
            {
                Collect(child, found);
            }
        }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        /// <summary>Runs the coroutine to its first yield now; the frame loop resumes it.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Engine.coroutines.RemoveAll(coroutine => coroutine.routine == routine);
        }

        /// <summary>Calls the message by name, private or public, as Unity does; an exception is logged.</summary>
        internal void Send(string message)
        {
            var method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try
            {
                method?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }

    /// <summary>Positions are in one plane, with no rotation or scale: the world position is the sum of the local ones.</summary>
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Transform parent { get; private set; }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            var world = position;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = world;
            }
        }

        public void Translate(Vector3 translation)
        {
            localPosition += translation;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        /// <summary>The rectangle around the pivot, in local units.</summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

        /// <summary>Bottom-left, top-left, top-right, bottom-right, in world units.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            var p = position;
            var r = rect;
            fourCornersArray[0] = new Vector3(p.x + r.xMin, p.y + r.yMin, p.z);
            fourCornersArray[1] = new Vector3(p.x + r.xMin, p.y + r.yMax, p.z);
            fourCornersArray[2] = new Vector3(p.x + r.xMax, p.y + r.yMax, p.z);
            fourCornersArray[3] = new Vector3(p.x + r.xMax, p.y + r.yMin, p.z);
        }
    }

    /// <summary>The player loop. The host builds the scene, then calls RunFrame once a frame.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(MonoBehaviour owner, IEnumerator routine)> coroutines = new List<(MonoBehaviour, IEnumerator)>();

        /// <summary>
        /// Start on the behaviours that have not started, Update on the started ones (both only where the
        /// object is active in the hierarchy), coroutines resumed once what they yielded is done, destroyed
        /// objects removed, and then layout groups laid out, as Unity does before it draws the frame.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            foreach (var behaviour in Behaviours().Where(b => !b.started))
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }
            foreach (var behaviour in Behaviours().Where(b => b.started))
            {
                behaviour.Send("Update");
            }
            foreach (var coroutine in coroutines.ToList())
            {
                if (!coroutines.Contains(coroutine))
                {
                    continue;
                }
                // A coroutine stops with its owner, as when the object is deactivated or destroyed.
                if (coroutine.owner.gameObject.destroyed || !coroutine.owner.gameObject.activeInHierarchy)
                {
                    coroutines.Remove(coroutine);
                }
                else if (!(coroutine.routine.Current is AsyncOperation operation && !operation.isDone)
                    && !(coroutine.routine.Current is CustomYieldInstruction instruction && instruction.keepWaiting))
                {
                    Step(coroutine);
                }
            }
            foreach (var gameObject in objects.Where(o => o.destroyed).ToList())
            {
                gameObject.transform.SetParent(null, false);
                objects.Remove(gameObject);
            }
            foreach (var group in Behaviours().OfType<HorizontalLayoutGroup>())
            {
                group.Layout();
            }
        }

        /// <summary>Empties the scene, its coroutines and the registered prefabs, for a new scene.</summary>
        public static void Clear()
        {
            objects.Clear();
            coroutines.Clear();
            Resources.prefabs.Clear();
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = (owner, routine);
            coroutines.Add(coroutine);
            Step(coroutine);
        }

        internal static void Destroy(GameObject gameObject)
        {
            gameObject.destroyed = true;
            foreach (var child in gameObject.transform.children)
            {
                Destroy(child.gameObject);
            }
        }

        static void Step((MonoBehaviour owner, IEnumerator routine) coroutine)
        {
            bool goesOn;
            try
            {
                goesOn = coroutine.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                goesOn = false;
            }
            if (!goesOn)
            {
                coroutines.Remove(coroutine);
            }
        }

        static List<MonoBehaviour> Behaviours() =>
            objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
    }
}

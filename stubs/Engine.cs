// Stand-in for the Unity engine's objects, frame loop, time, physics and keyboard: a plain
// replacement that lets the plugin's code run outside the engine. Not Unity itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public enum HideFlags { None = 0, HideAndDontSave = 61 }

public enum KeyCode { None = 0, Minus = 45, F10 = 291 }

public class Object
{
    public string name { get; set; }
    public HideFlags hideFlags { get; set; }

    public static implicit operator bool(Object exists) => exists is not null;

    /// <summary>Every object of the stand-in lives for the whole session; nothing to do.</summary>
    public static void DontDestroyOnLoad(Object target)
    {
    }
}

public class GameObject : Object
{
    private readonly List<Component> _components = new();

    public GameObject(string name)
    {
        this.name = name;
        Engine.Objects.Add(this);
    }

    internal IEnumerable<Component> Components => _components;

    /// <summary>Creates the component and calls its Awake at once, as Unity does.</summary>
    public T AddComponent<T>() where T : Component, new()
    {
        T component = new T { gameObject = this };
        _components.Add(component);
        Engine.Call(component, "Awake");
        return component;
    }

    public T GetComponent<T>() where T : Component => _components.OfType<T>().FirstOrDefault();
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
}

public class MonoBehaviour : Component
{
    /// <summary>Runs the routine to its first yield now, then resumes it once a frame.</summary>
    public void StartCoroutine(IEnumerator routine)
    {
        if (routine.MoveNext())
        {
            Engine.Coroutines.Add(routine);
        }
    }
}

public class Rigidbody : Component
{
    public Vector3 position;
    public Vector3 linearVelocity;
}

public static class Time
{
    public static int frameCount { get; internal set; }
    public static float fixedDeltaTime => 0.02f;
    public static float time => frameCount * fixedDeltaTime;
    public static float unscaledTime => time;
    public static float unscaledDeltaTime => fixedDeltaTime;
}

public static class Input
{
    private static readonly Dictionary<KeyCode, int> Down = new();

    /// <summary>For the host: the key goes down in the next frame.</summary>
    public static void Press(KeyCode key) => Down[key] = Time.frameCount + 1;

    public static bool GetKeyDown(KeyCode key) => Down.TryGetValue(key, out int frame) && frame == Time.frameCount;
}

/// <summary>The host's side of the engine: the scene's objects and one frame at a time.</summary>
public static class Engine
{
    public const float Gravity = 9.81f;

    internal static readonly List<GameObject> Objects = new();
    internal static readonly List<IEnumerator> Coroutines = new();

    /// <summary>Starts an empty scene: the objects of the last one are no longer run.</summary>
    public static void NewScene()
    {
        Objects.Clear();
        Coroutines.Clear();
    }

    /// <summary>One frame of 0.02 s: FixedUpdate, the physics step, Update, coroutines, OnGUI.</summary>
    public static void Frame()
    {
        Time.frameCount++;
        Component[] live = Objects.SelectMany(o => o.Components).ToArray();
        Call(live, "FixedUpdate");
        foreach (Rigidbody body in live.OfType<Rigidbody>())
        {
            // The ground is the plane y = 0.
            body.linearVelocity.y -= Gravity * Time.fixedDeltaTime;
            body.position += body.linearVelocity * Time.fixedDeltaTime;
            if (body.position.y <= 0f)
            {
                body.position.y = 0f;
                body.linearVelocity.y = Math.Max(0f, body.linearVelocity.y);
            }
        }
        Call(live, "Update");
        foreach (IEnumerator routine in Coroutines.ToArray())
        {
            if (!routine.MoveNext())
            {
                Coroutines.Remove(routine);
            }
        }
        GUI.Labels.Clear();
        Call(live, "OnGUI");
    }

    /// <summary>Runs frames for the given seconds.</summary>
    public static void Run(float seconds)
    {
        int frames = (int)Math.Round(seconds / Time.fixedDeltaTime);
        for (int i = 0; i < frames; i++)
        {
            Frame();
        }
    }

    private static void Call(IEnumerable<Component> components, string message)
    {
        foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>())
        {
            Call(behaviour, message);
        }
    }

    /// <summary>Unity finds its messages by name, private or not.</summary>
    internal static void Call(Component component, string message)
    {
        MethodInfo method = component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
        try
        {
            method?.Invoke(component, null);
        }
        catch (TargetInvocationException e)
        {
            Console.WriteLine($"[Engine] {message} of {component.GetType().Name} threw: {e.InnerException}");
        }
    }
}

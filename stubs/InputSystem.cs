// Stand-in for Unity's Input System: actions that the host presses and releases.
using System.Collections.Generic;

namespace UnityEngine.InputSystem;

public class InputAction
{
    private bool _held;
    private int _pressFrame;

    /// <summary>For the host: the button goes down in the next frame and stays down.</summary>
    public void Press()
    {
        if (!_held)
        {
            _pressFrame = Time.frameCount + 1;
        }
        _held = true;
    }

    /// <summary>For the host: the button comes up.</summary>
    public void Release() => _held = false;

    public bool IsPressed() => _held;

    public bool WasPressedThisFrame() => _held && _pressFrame == Time.frameCount;
}

public class InputActionAsset
{
    private readonly Dictionary<string, InputAction> _actions = new();

    public InputActionAsset(params string[] names)
    {
        foreach (string name in names)
        {
            _actions[name] = new InputAction();
        }
    }

    public InputAction this[string actionName] => _actions[actionName];
}

public class PlayerInput : MonoBehaviour
{
    public InputActionAsset actions { get; set; }
}

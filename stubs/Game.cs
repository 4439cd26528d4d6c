// Stand-in for the game that loads the plugin: its player, movement, input, chat, boat and kill
// score, plain enough for the plugin to run against. Not the game itself.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.InputSystem;

public class Player : MonoBehaviour
{
    public static Player LocalPlayer { get; set; }

    public PlayerMovement Movement { get; set; }
    public bool BlockInputs { get; set; }
    public Quaternion CurPlayerRot { get; set; } = Quaternion.identity;
}

public class PlayerMovement : MonoBehaviour
{
    /// <summary>Upward speed of a jump: about 1 s in the air.</summary>
    private const float JumpSpeed = Engine.Gravity / 2f;

    // The plugin reads and writes these by name.
#pragma warning disable CS0169, CS0414
    private Rigidbody _rig;
    private Player _player;
    private float _sprintSpeed = 6f;
    private bool _isSwimming;
    private bool _hasJumped;
    private bool _hasInheritedVel;
    private float _groundAngle;
    private float _jumpAngle = 45f;
#pragma warning restore CS0169, CS0414

    public bool Grounded { get; private set; }
    public bool OnBoat { get; set; }
    /// <summary>Move input: x to the right, y forward.</summary>
    public Vector2 Input { get; set; }

    private void Awake()
    {
        _rig = gameObject.GetComponent<Rigidbody>();
        _player = gameObject.GetComponent<Player>();
    }

    private void FixedUpdate()
    {
        GroundCheck();
        if (Grounded && !_hasJumped && GameInfo.Input.actions["PlayerJump"].WasPressedThisFrame())
        {
            Jump();
        }
        Move();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void GroundCheck()
    {
        Grounded = _rig.position.y <= 0f;
        if (Grounded && _rig.linearVelocity.y <= 0f)
        {
            _hasJumped = false;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Jump()
    {
        _hasJumped = true;
        _rig.linearVelocity.y = JumpSpeed;
    }

    /// <summary>Runs at sprint speed where the input points; stops on the ground without input.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Move()
    {
        if (Input.sqrMagnitude > 0f)
        {
            Vector3 run = _player.CurPlayerRot * new Vector3(Input.x, 0f, Input.y) * _sprintSpeed;
            _rig.linearVelocity = new Vector3(run.x, _rig.linearVelocity.y, run.z);
        }
        else if (Grounded)
        {
            _rig.linearVelocity = new Vector3(0f, _rig.linearVelocity.y, 0f);
        }
    }
}

public static class Boat
{
    public static bool IsDrivingLocally { get; set; }
}

public static class ChatManager
{
    public static bool IsTyping { get; set; }
}

public static class GameInfo
{
    public static PlayerInput Input { get; set; }

    /// <summary>
    /// For the host: a new scene with the local player on the ground, standing still. The input
    /// stays the same for the whole session, its jump released.
    /// </summary>
    public static Player LoadScene()
    {
        Engine.NewScene();
        if (Input == null)
        {
            Input = new GameObject("Input").AddComponent<PlayerInput>();
            Input.actions = new InputActionAsset("PlayerJump");
        }
        Input.actions["PlayerJump"].Release();
        Boat.IsDrivingLocally = false;
        ChatManager.IsTyping = false;

        GameObject body = new GameObject("Player");
        body.AddComponent<Rigidbody>();
        Player player = body.AddComponent<Player>();
        player.Movement = body.AddComponent<PlayerMovement>();
        Player.LocalPlayer = player;
        return player;
    }
}

public class Bonus
{
    public Bonus(string name, float worth)
    {
        Name = name;
        Worth = worth;
    }

    public string Name { get; }
    public float Worth { get; }
}

public static class KillScoreCalculator
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static List<Bonus> GetMeleeBonuses() => new() { new Bonus("Melee", 1.5f) };

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static List<Bonus> GetRangedBonuses() => new() { new Bonus("Ranged", 1.2f) };
}

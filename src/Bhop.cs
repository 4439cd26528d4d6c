using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;

namespace HowToFishBhops;

/// <summary>
/// The whole bhop system.
///
/// After each GroundCheck, a landing with jump pressed within JumpBuffer seconds (or held, with auto
/// bhop on) hops straight away by calling the game's own Jump(). Every hop of a chain adds speed up
/// to MaxSpeed times sprint speed, and while the chain lasts the run speed is held along a direction
/// that turns toward where you're actually moving. Staying on the ground past HopWindow ends the chain.
/// </summary>
[HarmonyPatch]
public static class Bhop
{
    /// <summary>
    /// Private PlayerMovement fields are read and written by name through Harmony field refs.
    /// </summary>
    private static readonly AccessTools.FieldRef<PlayerMovement, Rigidbody> Rig =
        AccessTools.FieldRefAccess<PlayerMovement, Rigidbody>("_rig");
    private static readonly AccessTools.FieldRef<PlayerMovement, Player> Owner =
        AccessTools.FieldRefAccess<PlayerMovement, Player>("_player");
    private static readonly AccessTools.FieldRef<PlayerMovement, float> SprintSpeedRef =
        AccessTools.FieldRefAccess<PlayerMovement, float>("_sprintSpeed");
    private static readonly AccessTools.FieldRef<PlayerMovement, bool> IsSwimming =
        AccessTools.FieldRefAccess<PlayerMovement, bool>("_isSwimming");
    private static readonly AccessTools.FieldRef<PlayerMovement, bool> HasJumped =
        AccessTools.FieldRefAccess<PlayerMovement, bool>("_hasJumped");
    private static readonly AccessTools.FieldRef<PlayerMovement, bool> HasInheritedVel =
        AccessTools.FieldRefAccess<PlayerMovement, bool>("_hasInheritedVel");
    private static readonly AccessTools.FieldRef<PlayerMovement, float> GroundAngle =
        AccessTools.FieldRefAccess<PlayerMovement, float>("_groundAngle");
    private static readonly AccessTools.FieldRef<PlayerMovement, float> JumpAngle =
        AccessTools.FieldRefAccess<PlayerMovement, float>("_jumpAngle");

    /// <summary>
    /// Starts true so that the first grounded GroundCheck is not taken as a landing.
    /// </summary>
    private static bool _wasGrounded = true;

    /// <summary>True while an auto-hop's Jump() is running.</summary>
    private static bool _autoHop;

    /// <summary>
    /// Set on any airborne check. A hop extends the chain only once the player has been off the
    /// ground since the previous hop, so a second Jump() on the same takeoff is not counted.
    /// </summary>
    private static bool _leftGround;
    /// <summary>
    /// At -100, Time.time minus this is far above any JumpBuffer (0.3 at most), so no press counts
    /// as buffered at start.
    /// </summary>
    private static float _lastPress = -100f;
    private static float _landTime;
    private static float _jumpTime;
    /// <summary>
    /// Horizontal speed last forced onto the rigidbody. A value of 0 means none yet, which turns
    /// off the slowdown check in BeforeMove.
    /// </summary>
    private static float _lastApplied;
    private static Vector3 _dir;

    public static int Chain { get; private set; }
    public static float Speed { get; private set; }
    public static float CurrentSpeed { get; private set; }
    /// <summary>
    /// Starts at 1 so the speed ratios elsewhere divide by a nonzero value before the first Move.
    /// </summary>
    public static float SprintSpeed { get; private set; } = 1f;
    public static bool ChainIsAuto { get; private set; }

    public static bool IsLocal(PlayerMovement m)
    {
        Player local = Player.LocalPlayer;
        return local && local.Movement == m;
    }

    /// <summary>Whether a bhop can even start, before any jump or hop timing is considered.</summary>
    private static bool CanBhop(PlayerMovement m)
    {
        Player p = Owner(m);
        return Plugin.Enabled.Value && p && !p.BlockInputs
            && !IsSwimming(m) && !m.OnBoat && !HasInheritedVel(m) && !Boat.IsDrivingLocally;
    }

    /// <summary>End the chain, e.g. on death or when control is taken away.</summary>
    public static void Break()
    {
        // Without this early return, repeated calls with no chain would fire OnChainBroken again.
        if (Chain == 0)
        {
            return;
        }
        Chain = 0;
        Speed = 0f;
        _lastApplied = 0f;
        ChainIsAuto = false;
        BhopController.OnChainBroken();
    }

    private static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);

    private static InputAction _jumpAction;

    /// <summary>
    /// The lookup is cached once found. A failed lookup leaves it null, so the next call tries
    /// again.
    /// </summary>
    private static InputAction JumpAction()
    {
        try
        {
            if (_jumpAction == null && GameInfo.Input)
            {
                _jumpAction = GameInfo.Input.actions["PlayerJump"];
            }
        }
        catch
        {
            _jumpAction = null;
        }

        return _jumpAction;
    }

    private static bool JumpHeld()
    {
        if (ChatManager.IsTyping)
        {
            return false;
        }
        try
        {
            InputAction action = JumpAction();
            return action != null && action.IsPressed();
        }
        catch
        {
            _jumpAction = null;
            return false;
        }
    }

    /// <summary>Polled from the controller's Update, so a press is remembered for the jump buffer.</summary>
    public static void PollJumpPress()
    {
        if (ChatManager.IsTyping)
        {
            return;
        }
        try
        {
            InputAction action = JumpAction();
            if (action != null && action.WasPressedThisFrame())
            {
                _lastPress = Time.time;
            }
        }
        catch
        {
            _jumpAction = null;
        }
    }

    /// <summary>Tracks landings and hops the moment the player touches the ground with jump buffered or held.</summary>
    [HarmonyPatch(typeof(PlayerMovement), "GroundCheck")]
    [HarmonyPostfix]
    private static void AfterGroundCheck(PlayerMovement __instance)
    {
        if (!IsLocal(__instance))
        {
            return;
        }

        bool grounded = __instance.Grounded;
        if (grounded && !_wasGrounded)
        {
            _landTime = Time.time;
        }
        if (!grounded)
        {
            _leftGround = true;
        }

        _wasGrounded = grounded;

        // Hops only on ground flatter than the jump angle, and not when the game has already
        // jumped this landing.
        if (!grounded || HasJumped(__instance) || GroundAngle(__instance) >= JumpAngle(__instance) || !CanBhop(__instance))
        {
            return;
        }

        // A buffered press is checked first, and its jump is not flagged auto, so AutoBhopGain
        // never scales it.
        if (Time.time - _lastPress <= Plugin.JumpBuffer.Value)
        {
            __instance.Jump();
            return;
        }

        if (Plugin.AutoBhop.Value && JumpHeld())
        {
            // The flag is set only around this call so AfterJump can tell an auto hop. The finally
            // block clears it even if Jump throws.
            _autoHop = true;
            try
            {
                __instance.Jump();
            }
            finally
            {
                _autoHop = false;
            }
        }
    }

    [HarmonyPatch(typeof(PlayerMovement), "Jump")]
    [HarmonyPostfix]
    private static void AfterJump(PlayerMovement __instance)
    {
        if (!IsLocal(__instance))
        {
            return;
        }

        // The buffered press has been used.
        _lastPress = -100f;

        if (!CanBhop(__instance))
        {
            return;
        }

        Rigidbody rig = Rig(__instance);
        if (!rig)
        {
            return;
        }

        // The 0.01 floor keeps every later division by SprintSpeed finite.
        SprintSpeed = Mathf.Max(0.01f, SprintSpeedRef(__instance));
        Vector3 vel = Flat(rig.linearVelocity);
        float cap = SprintSpeed * Plugin.MaxSpeed.Value;

        // A jump while the chain runs but before leaving the ground falls to the else branch and
        // is ignored.
        if (Chain > 0 && _leftGround)
        {
            Chain++;
            // Speed is gained only while there is movement input.
            float gain = __instance.Input.sqrMagnitude > 0.01f ? SprintSpeed * Plugin.SpeedGainPerHop.Value : 0f;
            if (_autoHop)
            {
                gain *= Plugin.AutoBhopGain.Value;
            }
            // Example: sprint 6, MaxSpeed 2.5 gives cap 15. With Speed 10, velocity 11 and gain
            // 0.48, the result is 11.48. A Speed already above the cap is held there, never
            // raised.
            Speed = Mathf.Min(Mathf.Max(Speed, vel.magnitude) + gain, Mathf.Max(cap, Speed));
        }
        else if (Chain == 0)
        {
            // A new chain starts from whatever speed you already have.
            Chain = 1;
            Speed = vel.magnitude;
            // When standing still, the direction comes from where the player faces.
            _dir = vel.sqrMagnitude > 0.0001f
                ? vel.normalized
                : Flat(Owner(__instance).CurPlayerRot * Vector3.forward).normalized;
        }
        else
        {
            return;
        }

        if (_autoHop)
        {
            ChainIsAuto = true;
        }

        _leftGround = false;
        _jumpTime = Time.time;
        BhopController.OnHop(Chain, _autoHop);
    }

    /// <summary>A sudden loss of speed (hitting a wall) drops the chain's speed to match.</summary>
    [HarmonyPatch(typeof(PlayerMovement), "Move")]
    [HarmonyPrefix]
    private static void BeforeMove(PlayerMovement __instance)
    {
        if (!IsLocal(__instance) || Chain == 0)
        {
            return;
        }

        Rigidbody rig = Rig(__instance);
        if (!rig)
        {
            return;
        }

        float speed = Flat(rig.linearVelocity).magnitude;
        // A drop below 70% of the speed last applied counts as a hit. Example: applied 10, now
        // 6.9, so Speed falls to 6.9 before the postfix reapplies it.
        if (_lastApplied > 0f && speed < _lastApplied * 0.7f)
        {
            Speed = Mathf.Min(Speed, speed);
        }
    }

    /// <summary>Ends the chain when it should, and otherwise keeps the chain's speed along the steered direction.</summary>
    [HarmonyPatch(typeof(PlayerMovement), "Move")]
    [HarmonyPostfix]
    private static void AfterMove(PlayerMovement __instance)
    {
        if (!IsLocal(__instance))
        {
            return;
        }

        Rigidbody rig = Rig(__instance);
        if (!rig)
        {
            return;
        }

        CurrentSpeed = Flat(rig.linearVelocity).magnitude;
        SprintSpeed = Mathf.Max(0.01f, SprintSpeedRef(__instance));

        if (Chain == 0)
        {
            return;
        }

        if (!CanBhop(__instance))
        {
            Break();
            return;
        }

        float now = Time.time;
        if (__instance.Grounded)
        {
            // Two timeouts apply. After a landing, the player has HopWindow to hop. If the player
            // never left the ground since the last hop, the chain ends 0.4 s after that jump.
            if ((_leftGround && now - _landTime > Plugin.HopWindow.Value) || (!_leftGround && now - _jumpTime > 0.4f))
            {
                Break();
                return;
            }
        }

        Vector3 vel = rig.linearVelocity;
        Vector3 flat = Flat(vel);
        if (flat.sqrMagnitude > 0.0004f)
        {
            // Turning is capped per step. With a fixedDeltaTime of 0.02, a rate of 270 deg/s
            // allows 5.4 degrees. A maxMagnitudeDelta of 0 keeps the length unchanged.
            _dir = Vector3.RotateTowards(_dir, flat.normalized, Plugin.AirTurnSpeed.Value * Mathf.Deg2Rad * Time.fixedDeltaTime, 0f);
        }
        _dir.y = 0f;
        // A zero direction would give zero speed, so this step is skipped instead.
        if (_dir.sqrMagnitude < 0.0001f)
        {
            return;
        }
        _dir.Normalize();

        // Never pushes below the current horizontal speed. Vertical velocity is left as the game
        // set it.
        float speed = Mathf.Max(Speed, flat.magnitude);
        Vector3 target = _dir * speed;
        rig.linearVelocity = new Vector3(target.x, vel.y, target.z);
        _lastApplied = speed;
        CurrentSpeed = speed;
    }
}

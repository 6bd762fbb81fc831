// Stand-in for the game's characters, which cannot run here: the local player with its stamina,
// fishing skill, inventory and messages, and a frame that hands the host's input to the same
// calls the game makes (SetControls, SetMouseLook, the animator's floats, UpdateRotation), so the
// plug-in's patches act on real calls. No combat, movement or game rules beyond that.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    protected static readonly int s_sidewaySpeed = ZSyncAnimation.GetHash("sideway_speed");
    protected static readonly int s_blocking = ZSyncAnimation.GetHash("blocking");

    public float m_health = 100f;
    protected bool m_blocking;
    protected Quaternion m_lookYaw = Quaternion.identity;
    protected ZSyncAnimation m_zanim;

    protected virtual void Awake() => m_zanim = GetComponent<ZSyncAnimation>();

    public bool IsDead() => m_health <= 0f;
    public bool IsBlocking() => m_blocking;
    public Quaternion GetLookYaw() => m_lookYaw;
    public ZSyncAnimation GetZAnim() => m_zanim;

    public void SetLookDir(Vector3 dir, float transitionTime = 0f)
    {
        dir.y = 0f;
        if (dir.sqrMagnitude > 0f) m_lookYaw = Quaternion.LookRotation(dir);
    }

    // The body faces the look. Patched methods are kept out of their callers' compiled code.
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void UpdateRotation() => transform.rotation = m_lookYaw;
}

public class Player : Character
{
    public static Player m_localPlayer;
    private static long s_nextUser = 1;

    public float m_stamina = 100f;
    public float m_maxStamina = 100f;
    private readonly Skills m_skills = new Skills();
    private readonly Inventory m_inventory = new Inventory(8);
    private long m_userId;
    private bool m_attack;

    protected override void Awake()
    {
        base.Awake();
        m_userId = s_nextUser++;
    }

    // A menu open takes the input away from the player.
    private bool TakeInput() => !GameHost.MenuOpen;

    // The player's frame: the input goes to the controls and the look, the animator gets the block
    // state and the sideways speed (0: the player stands), and the body turns to the look.
    private void Update()
    {
        if (this != m_localPlayer || IsDead()) return;
        bool input = TakeInput();
        SetControls(input && (ZInput.GetButtonDown("Attack") || ZInput.GetButtonDown("JoyAttack")),
            input && (ZInput.GetButton("Attack") || ZInput.GetButton("JoyAttack")), false, false,
            input && (ZInput.GetButtonDown("Block") || ZInput.GetButtonDown("JoyBlock")),
            input && (ZInput.GetButton("Block") || ZInput.GetButton("JoyBlock")));
        SetMouseLook(input ? ZInput.GetMouseDelta() : Vector2.zero);
        m_zanim.SetBool(s_blocking, m_blocking);
        m_zanim.SetFloat(s_sidewaySpeed, 0f);
        UpdateRotation();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetControls(bool attack, bool attackHold, bool secondaryAttack, bool secondaryAttackHold,
        bool block, bool blockHold)
    {
        m_attack = attack || attackHold || secondaryAttack || secondaryAttackHold;
        m_blocking = block || blockHold;
    }

    // One pixel of mouse movement turns the look one degree.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetMouseLook(Vector2 mouseLook) => m_lookYaw = m_lookYaw * Quaternion.Euler(0f, mouseLook.x, 0f);

    public bool InAttack() => m_attack;
    public ZDOID GetZDOID() => new ZDOID(m_userId);
    public Inventory GetInventory() => m_inventory;
    public float GetStamina() => m_stamina;
    public bool HaveStamina(float amount = 0f) => m_stamina > amount;
    public void UseStamina(float amount) => m_stamina = Mathf.Max(0f, m_stamina - amount);
    public void AddStamina(float amount) => m_stamina = Mathf.Min(m_maxStamina, m_stamina + amount);
    public float GetSkillFactor(Skills.SkillType skill) => m_skills.GetSkillLevel(skill) / 100f;
    public void RaiseSkill(Skills.SkillType skill, float value = 1f) => m_skills.RaiseSkill(skill, value);
    public Skills GetSkills() => m_skills;

    public void Message(MessageHud.MessageType type, string msg)
    {
        if (MessageHud.instance) MessageHud.instance.ShowMessage(type, msg);
    }
}

// Each point raised is a tenth of a level, up to level 100.
public class Skills
{
    public enum SkillType { Fishing }

    private readonly Dictionary<SkillType, float> m_levels = new Dictionary<SkillType, float>();

    public float GetSkillLevel(SkillType skill) => m_levels.TryGetValue(skill, out float level) ? level : 0f;
    public void RaiseSkill(SkillType skill, float value) => m_levels[skill] = Mathf.Min(100f, GetSkillLevel(skill) + value * 0.1f);
}

public class ZSyncAnimation : MonoBehaviour
{
    private Animator m_animator;

    private void Awake() => m_animator = GetComponentInChildren<Animator>();

    public static int GetHash(string name) => Animator.StringToHash(name);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetFloat(int hash, float value) => m_animator.SetFloat(hash, value);

    public void SetBool(int hash, bool value) => m_animator.SetBool(hash, value);
}

// The host sets each frame's input before it runs: the buttons held, the mouse's movement and
// the right stick. The device used last counts as the active one.
public static class ZInput
{
    private static HashSet<string> s_held = new HashSet<string>();
    private static HashSet<string> s_last = new HashSet<string>();
    private static Vector2 s_mouse;
    private static float s_stickX;
    private static bool s_gamepad;

    public static void SetInput(IEnumerable<string> held, Vector2 mouseDelta, float rightStickX)
    {
        s_last = s_held;
        s_held = new HashSet<string>(held);
        s_mouse = mouseDelta;
        s_stickX = rightStickX;
        bool pad = rightStickX != 0f;
        foreach (string button in s_held) pad |= button.StartsWith("Joy");
        if (pad) s_gamepad = true;
        else if (s_held.Count > 0 || mouseDelta != Vector2.zero) s_gamepad = false;
    }

    public static bool GetButton(string name) => s_held.Contains(name);
    public static bool GetButtonDown(string name) => s_held.Contains(name) && !s_last.Contains(name);
    public static Vector2 GetMouseDelta() => s_mouse;
    public static float GetJoyRightStickX() => s_stickX;
    public static bool IsGamepadActive() => s_gamepad;
}

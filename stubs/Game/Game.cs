// Stand-in for the game's Skills, Character and Player. The host sets the water level, the move and
// look directions and the skill levels.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class Skills
{
    public enum SkillType
    {
        Run,
        Swim
    }
}

public class Character : MonoBehaviour
{
    public float m_swimSpeed = 2f;
    public float m_waterLevel;
    public Vector3 m_moveDir;
    public Vector3 m_lookDir;
    public float m_maxStamina = 100f;
    public float m_stamina = 100f;
    public float m_health = 100f;
    protected Rigidbody m_body = new Rigidbody();

    public void UseStamina(float v) => m_stamina = Mathf.Max(0f, m_stamina - v);

    public void AddStamina(float v) => m_stamina = System.Math.Min(m_maxStamina, m_stamina + v);

    public float GetStamina() => m_stamina;

    public float GetHealth() => m_health;

    public void SetHealth(float health) => m_health = health;

    public bool IsSwimming() => transform.position.y <= m_waterLevel;

    public Vector3 GetLookDir() => m_lookDir;

    public Vector3 GetVelocity() => m_body.linearVelocity;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateSwimming(float dt)
    {
        // The body swims along the move direction and the water lifts it back to its level.
        float y = transform.position.y;
        Vector3 velocity = m_moveDir * m_swimSpeed;
        velocity.y = (Mathf.MoveTowards(y, m_waterLevel, 2f * dt) - y) / dt;
        m_body.linearVelocity = velocity;
    }

    private void FixedUpdate()
    {
        bool swimming = IsSwimming();
        if (swimming) UpdateSwimming(Time.deltaTime);
        Vector3 position = transform.position + m_body.linearVelocity * Time.deltaTime;
        // Rounding must not lift a swimmer past the water level.
        if (swimming && position.y > m_waterLevel) position.y = m_waterLevel;
        transform.position = position;
    }
}

public class Player : Character
{
    public static Player m_localPlayer;
    public float m_swimStaminaDrainMinSkill;
    public float m_swimStaminaDrainMaxSkill;
    public Dictionary<Skills.SkillType, float> m_skillLevels = new Dictionary<Skills.SkillType, float>();

    public float GetSkillLevel(Skills.SkillType skill)
    {
        m_skillLevels.TryGetValue(skill, out float level);
        return level;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RaiseSkill(Skills.SkillType skill, float value)
    {
        m_skillLevels[skill] = GetSkillLevel(skill) + value;
    }

    // The engine's late frame message.
    private void LateUpdate()
    {
    }
}

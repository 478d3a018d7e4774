/*
 * Holds a health value that starts at maxHealth when its serialized backing is zero. Any write
 * through curHealth that leaves it at or below zero destroys this GameObject.
 */
using UnityEngine;

public class BaseHealthStat : MonoBehaviour
{
    [SerializeField] public float maxHealth;
    [SerializeField] private float backingHealth;
    public GameObject lastDamageSource;

    void Start()
    {
        if (backingHealth == 0)
        {
            backingHealth = maxHealth;
        }
    }

    [SerializeField] public float curHealth
    {
        get
        {
            return backingHealth;
        }
        set
        {
            backingHealth = value;
            if (backingHealth <= 0)
            {
                GameObject.Destroy(gameObject);
            }
        }
    }
}

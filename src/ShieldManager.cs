/*
 * A singleton front for a serialized ShieldSODatabase that forwards lookups by type or pool name.
 * When no database is assigned it logs a warning in Awake, and each lookup returns null, false or
 * a new empty collection.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShieldManager : Singleton<ShieldManager>
{
    [SerializeField]
    private ShieldSODatabase database;

    protected override void Awake()
    {
        base.Awake();

        if (database == null)
        {
            Debug.LogWarning("[ShieldManager] ShieldSODatabase not assigned and not found in Resources/ShieldSODatabase. Some lookups will return null.");
        }
    }

    public ShieldSO GetShieldSO(ShieldType type)
    {
        if (database == null) return null;
        return database.GetByType(type);
    }

    public ShieldSO GetShieldSOByPoolName(string poolName)
    {
        if (database == null) return null;
        return database.GetByPoolName(poolName);
    }

    public IReadOnlyList<ShieldSO> GetAllShieldSOs()
    {
        // A new empty list is built on each call when there is no database.
        return database != null ? database.GetAll() : new List<ShieldSO>();
    }

    public bool HasShieldType(ShieldType type)
    {
        return database != null && database.ContainsType(type);
    }

    public Dictionary<ShieldType, ShieldSO> GetTypeIndexSnapshot()
    {
        return database != null ? database.GetTypeIndexSnapshot() : new Dictionary<ShieldType, ShieldSO>();
    }
}

/*
 * Forwards player contact with this 2D trigger to the WorldEntity_G given to Initialize: entering
 * calls OnPlayerEnterPerception and leaving calls OnPlayerExitPerception, each with the player's
 * transform.
 */
using UnityEngine;

/// <summary>
/// 实体感知触发器
/// </summary>
[RequireComponent(typeof(CircleCollider2D))]
public class EntityPerceptionTrigger_G : MonoBehaviour
{
    private WorldEntity_G parentEntity;

    public void Initialize(WorldEntity_G entity)
    {
        parentEntity = entity;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Only colliders on the layer named "Player" count, and events arriving before Initialize
        // are ignored.
        if (other.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            if (parentEntity != null)
            {
                parentEntity.OnPlayerEnterPerception(other.transform);
            }
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            if (parentEntity != null)
            {
                parentEntity.OnPlayerExitPerception(other.transform);
            }
        }
    }
}

/*
 * ScriptableObject asset that holds the icon sprite for an interaction.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewInteraction", menuName = "Interaction/Interaction Data")]
public class InteractionData : ScriptableObject
{
    [Header("交互信息")]
    public Sprite iconSprite;
}

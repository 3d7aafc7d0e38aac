/*
 * Marks a 2D trigger area: when a Player-tagged collider enters or leaves it, the point announces
 * itself through InteractionEventHandler. TriggerInteraction runs the Inspector UnityEvent and
 * then broadcasts the trigger, but only while canInteract is true.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Collider2D))]
public class InteractionPoint : MonoBehaviour
{
    [SerializeField] private string interactionName;
    [SerializeField] private InteractionData interactionData;
    [SerializeField] private Collider2D col;

    public InteractionData InteractionData => interactionData;
    public string InteractionName => interactionName;
    public bool CanInteract => canInteract;

    [SerializeField]private bool canInteract = true;
    [SerializeField]private UnityEvent OnInteractionTriggered;

    private void Awake()
    {
        // Falls back to the Collider2D that RequireComponent guarantees.
        if (col == null) col = GetComponent<Collider2D>();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            InteractionEventHandler.CallPlayerEnterInteractionRange(this);
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            InteractionEventHandler.CallPlayerExitInteractionRange(this);
        }
    }

    public void TriggerInteraction()
    {
        if (!canInteract) return;

        // The local UnityEvent fires before the global broadcast.
        OnInteractionTriggered?.Invoke();

        InteractionEventHandler.CallInteractionTriggered(this);
    }

    public void SetCanInteract(bool value)
    {
        canInteract = value;
        // The state event fires even when the value is unchanged, so InteractionManager can
        // refresh a displayed button.
        InteractionEventHandler.CallInteractionStateChanged(this, value);
    }
}

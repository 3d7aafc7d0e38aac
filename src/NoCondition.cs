/*
 * A condition that always holds and has no event, so callbacks are simply ignored.
 */
using System;

public class NoCondition : IEnhancementCondition
{
    public bool Evaluate(Entity entity) => true;
    public void Subscribe(Action callback) { }
    public void Unsubscribe(Action callback) { }
}

/*
 * A condition that holds for whichever entity dealt the most recent damage reported by
 * EventHandler.DamageReceivedEvent. The first Subscribe attaches one shared handler. Each damage
 * event records the attacker first and then runs every callback, so callbacks can call Evaluate to
 * test their own entity.
 */
using System;

public class OnAttackCondition: IEnhancementCondition
{
    private Action callbacks; // 保存所有回调的委托列表
    private Entity lastAttacker; // 记录最后一次造成伤害的攻击者
    private bool isSubscribedToEvent = false; // 标记是否已订阅事件

    public Entity GetLastAttacker()
    {
        return lastAttacker;
    }

    public bool Evaluate(Entity entity)
    {
        // 返回当前实体是否是最后一次造成伤害的攻击者
        return entity == lastAttacker;
    }

    public void Subscribe(Action cb)
    {
        callbacks += cb; // 将回调添加到委托列表中

        // 只订阅一次事件
        if (!isSubscribedToEvent)
        {
            EventHandler.DamageReceivedEvent += OnDamageDealt; // 订阅受伤事件
            isSubscribedToEvent = true;
        }
    }

    public void Unsubscribe(Action cb)
    {
        callbacks -= cb; // 从委托列表中移除回调

        // 如果没有订阅者了，取消订阅事件
        if (callbacks == null && isSubscribedToEvent)
        {
            // Removing the last delegate leaves callbacks null, and that is what detaches the
            // handler. A callback added twice must be removed twice.
            EventHandler.DamageReceivedEvent -= OnDamageDealt;
            isSubscribedToEvent = false;
        }
    }

    // 当发生伤害时触发回调
    private void OnDamageDealt(Entity attacker, Entity target, float damage)
    {
        lastAttacker = attacker; // 记录最后一个攻击者
        callbacks?.Invoke(); // 执行所有订阅的回调
    }
}

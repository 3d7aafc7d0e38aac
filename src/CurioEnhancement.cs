using UnityEngine;

/// <summary>
/// 奇物Enhancement基类 - 继承自Enhancement，添加奇物特定功能
/// </summary>
public abstract class CurioEnhancement : Enhancement
{
    /// <summary>
    /// Null owner makes Consume a no-op.
    /// </summary>
    protected CurioSO owner; // 所属的奇物
    
    /// <summary>
    /// 构造函数：从SO模板创建
    /// </summary>
    public CurioEnhancement(EnhancementSO template) : base(template)
    {
        // 基础初始化由基类处理
    }
    
    /// <summary>
    /// 设置所属的奇物
    /// </summary>
    public void SetOwner(CurioSO owner)
    {
        this.owner = owner;
    }
    
    /// <summary>
    /// 消耗一次使用次数
    /// </summary>
    protected void Consume()
    {
        if (owner != null)
        {
            owner.ConsumeUsage();
        }
    }
}

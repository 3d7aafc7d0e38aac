/*
 * Base for a container that fills itself with card instances, built from a list of selectable
 * items and parented to its own transform. OnCreateCards first clears, then creates up to maxCards
 * cards, starts a flip animation on each and hands each card its item. OnClearCards destroys the
 * tracked cards and every remaining child. Subclasses decide when these run.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 通用卡组控制器
/// 使用泛型约束确保类型安全，支持任何实现ISelectionCard的卡牌类型
/// </summary>
/// <typeparam name="TCard">卡牌类型，必须是MonoBehaviour和ISelectionCard</typeparam>
public abstract class GenericCardGroupController<TCard> : MonoBehaviour 
    where TCard : MonoBehaviour, ISelectionCard
{
    public int maxCards = 4;                       // 最大生成卡牌数量
    public TCard cardPrefab;                    // 卡牌预制体
    
    /// <summary>
    /// 动态生成的卡牌列表
    /// </summary>
    protected List<TCard> generatedCards = new();

    protected virtual void OnEnable()
    {
    }
    
    protected virtual void OnDisable()
    {
    }

    /// <summary>
    /// 动态生成指定数量的卡牌
    /// </summary>
    protected virtual void OnCreateCards(List<ISelectableItem> items)
    {
        // 先清除已有卡牌
        OnClearCards();
        
        // 生成指定数量的卡牌
        int count = Mathf.Min(items.Count, maxCards);
        // Only min(items.Count, maxCards) cards are made, so with 6 items and maxCards 4, items 4
        // and 5 get no card; items must not be null because Count is read before any check.
        for (int i = 0; i < count; i++)
        {
            // 实例化卡牌
            TCard card = Instantiate(cardPrefab, transform);
            
            // 先禁用再启用卡牌对象，重置Animator
            card.gameObject.SetActive(false);
            var cardAnimator = card.GetComponent<Animator>();
            card.gameObject.SetActive(true);
            
            // 播放对应翻牌动画
            if (cardAnimator != null)
            {
                // Only three flip states are used by name: card 0 plays Flip_1, card 1 plays
                // Flip_2, and cards 2 and up (including the fourth card under the default
                // maxCards) all play Flip_3.
                int flipAnimIndex = Mathf.Clamp(i, 0, 2);
                cardAnimator.Play($"Flip_{flipAnimIndex + 1}");
            }
            
            // 调用卡牌的Initialize方法设置数据
            card.Initialize(items[i]);
            
            generatedCards.Add(card);
        }
    }
    
    /// <summary>
    /// 清除所有生成的卡牌，用于重置功能
    /// </summary>
    protected virtual void OnClearCards()
    {
        // 清除代码生成的卡牌
        for (int i = generatedCards.Count - 1; i >= 0; i--)
        {
            if (generatedCards[i] != null)
            {
                Destroy(generatedCards[i].gameObject);
            }
        }
        generatedCards.Clear();
        
        // 同时清除编辑器中直接拖入Hierarchy的卡片
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            // Every child is destroyed, not just tracked cards, so anything else parented under
            // this object is removed too; cards created after this loop are not affected.
            Destroy(transform.GetChild(i).gameObject);
        }
    }
}

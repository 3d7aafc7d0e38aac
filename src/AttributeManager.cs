// AttributeManager.cs
// 属性管理器 - 基于 GameAttributes 静态类，通过字符串索引所有属性
//
// 使用方式：
//   1. 在 GameAttributes.cs 中声明静态属性
//   2. 通过 AttributeManager.Instance.GetIntAttribute("属性名") 获取当前值
//   3. 修改器通过 attributeName 参数关联

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// 属性管理器 - 基于单例模式，通过字符串索引所有属性
/// </summary>
public class AttributeManager : Singleton<AttributeManager>
{
    #region 属性系统

    /// <summary>
    /// 属性修饰器字典 - 使用属性 name 字符串索引
    /// </summary>
    private Dictionary<string, AttributeModifierCollection> modifiers = new Dictionary<string, AttributeModifierCollection>();

    /// <summary>
    /// 属性变化事件 - (属性name, 新值)
    /// </summary>
    public event System.Action<string, object> OnAttributeChanged;

    #endregion

    /// <summary>
    /// Attributes are built in Awake. Until it runs, the dictionary is empty, and every getter logs
    /// a warning and returns its type's default.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        InitializeAttributesFromStaticClass();
    }

    /// <summary>
    /// 从 GameAttributes 静态类初始化所有属性
    /// </summary>
    private void InitializeAttributesFromStaticClass()
    {
        // 使用反射获取 GameAttributes 中所有公共静态字段
        FieldInfo[] fields = typeof(GameAttributes).GetFields(BindingFlags.Public | BindingFlags.Static);

        // Each public static field of GameAttributes becomes one attribute keyed by its exact
        // field name. Fields that are not int, float or bool are skipped without a log.
        foreach (FieldInfo field in fields)
        {
            string attributeName = field.Name;
            Type fieldType = field.FieldType;

            // 根据字段类型创建对应的属性
            if (fieldType == typeof(int))
            {
                // The field's value at Awake time becomes the base. Later writes to the static
                // field do not reach the collection, because its base properties are set only in
                // its constructor.
                int defaultValue = (int)field.GetValue(null);
                AttributeDefinition def = new AttributeDefinition
                {
                    attributeName = attributeName,
                    type = AttributeModifierType.Int,
                    baseIntValue = defaultValue
                };
                // Field names are unique within one class, so during one pass each assignment
                // creates a separate entry.
                modifiers[attributeName] = new AttributeModifierCollection(def);
                Debug.Log($"[AttributeManager] 初始化整数属性: {attributeName} = {defaultValue}");
            }
            else if (fieldType == typeof(float))
            {
                float defaultValue = (float)field.GetValue(null);
                AttributeDefinition def = new AttributeDefinition
                {
                    attributeName = attributeName,
                    type = AttributeModifierType.Float,
                    baseFloatValue = defaultValue
                };
                modifiers[attributeName] = new AttributeModifierCollection(def);
                Debug.Log($"[AttributeManager] 初始化浮点属性: {attributeName} = {defaultValue}");
            }
            else if (fieldType == typeof(bool))
            {
                bool defaultValue = (bool)field.GetValue(null);
                AttributeDefinition def = new AttributeDefinition
                {
                    attributeName = attributeName,
                    type = AttributeModifierType.Bool,
                    baseBoolValue = defaultValue
                };
                modifiers[attributeName] = new AttributeModifierCollection(def);
                Debug.Log($"[AttributeManager] 初始化布尔属性: {attributeName} = {defaultValue}");
            }
        }

        // The count covers only the int, float and bool fields, so it can be lower than the number
        // of fields declared.
        Debug.Log($"[AttributeManager] 从GameAttributes初始化完成，共 {modifiers.Count} 个属性");
    }

    #region 整数属性处理

    /// <summary>
    /// 获取整数属性的最终计算值
    /// </summary>
    /// <param name="attributeName">属性name</param>
    /// <returns>计算后的最终值：(基础值 + Σ加法修改器) × (1 + Σ(乘法修改器 - 1))</returns>
    public int GetIntAttribute(string attributeName)
    {
        // A missing name and a wrong type both return 0, so the return value alone cannot tell
        // them apart from a real 0. Only the log level differs: a warning here, an error below.
        if (!modifiers.ContainsKey(attributeName))
        {
            Debug.LogWarning($"[AttributeManager] 属性 '{attributeName}' 不存在");
            return 0;
        }

        AttributeModifierCollection collection = modifiers[attributeName];
        if (collection.attributeType != AttributeModifierType.Int)
        {
            Debug.LogError($"[AttributeManager] 属性 '{attributeName}' 不是整数类型");
            return 0;
        }

        // Worked example: base 10, additive sources +2 and +0, multipliers 1.5 and 1.2 give (10 +
        // 2) × (1 + 0.5 + 0.2) = 20.4, which rounds to 20.
        int basePart = collection.BaseIntValue;
        int additivePart = collection.GetAdditiveSum();
        float multiplierPart = collection.GetMultiplier();

        // Rounding happens once, on the final product. Mathf.RoundToInt sends exact halves to the
        // even integer, so 2.5 gives 2 and 3.5 gives 4.
        int result = Mathf.RoundToInt((basePart + additivePart) * multiplierPart);
        return result;
    }

    /// <summary>
    /// 添加整数 加法修改器（不同 sourceId 可共存，相相加）
    /// </summary>
    public void AddIntModifier(string attributeName, int value, string sourceId)
    {
        // Validation rejects both unknown names and type mismatches. In either case nothing is
        // stored and no event fires.
        if (!ValidateAttributeModifierType(attributeName, AttributeModifierType.Int))
            return;

        // Modifiers are keyed by sourceId. Adding again with the same id replaces the earlier
        // value instead of stacking, while different ids are summed.
        modifiers[attributeName].AddAdditiveModifier(value, sourceId);
        // Listeners receive the recomputed final value, boxed as object, after the modifier has
        // already been stored.
        OnAttributeChanged?.Invoke(attributeName, GetIntAttribute(attributeName));
        Debug.Log($"[AttributeManager] 添加加法修改器: {attributeName} +{value} (来源ID: {sourceId})");
    }

    /// <summary>
    /// 移除整数 加法修改器
    /// </summary>
    public void RemoveIntModifier(string attributeName, string sourceId)
    {
        // Removal only checks that the name exists. An unknown sourceId leaves the dictionaries
        // unchanged, yet the change event still fires with the current value.
        if (!modifiers.ContainsKey(attributeName))
            return;

        modifiers[attributeName].RemoveAdditiveModifier(sourceId);
        OnAttributeChanged?.Invoke(attributeName, GetIntAttribute(attributeName));
        Debug.Log($"[AttributeManager] 移除加法修改器: {attributeName} (来源ID: {sourceId})");
    }

    /// <summary>
    /// 添加整数 乘法修改器（不同 sourceId 可共存，叠加）
    /// </summary>
    public void AddIntMultiplier(string attributeName, float multiplier, string sourceId)
    {
        if (!ValidateAttributeModifierType(attributeName, AttributeModifierType.Int))
            return;

        // Int and float attributes both use the collection's single multiplier dictionary. A
        // factor of 1 contributes nothing to the result.
        modifiers[attributeName].AddMultiplier(multiplier, sourceId);
        OnAttributeChanged?.Invoke(attributeName, GetIntAttribute(attributeName));
        Debug.Log($"[AttributeManager] 添加乘法修改器: {attributeName} x{multiplier} (来源ID: {sourceId})");
    }

    /// <summary>
    /// 移除整数 乘法修改器
    /// </summary>
    public void RemoveIntMultiplier(string attributeName, string sourceId)
    {
        if (!modifiers.ContainsKey(attributeName))
            return;

        modifiers[attributeName].RemoveMultiplier(sourceId);
        OnAttributeChanged?.Invoke(attributeName, GetIntAttribute(attributeName));
        Debug.Log($"[AttributeManager] 移除乘法修改器: {attributeName} (来源ID: {sourceId})");
    }

    #endregion

    #region 浮点属性处理

    /// <summary>
    /// 获取浮点属性的最终计算值
    /// </summary>
    public float GetFloatAttribute(string attributeName)
    {
        // Same fallback as the integer getter: 0f for a missing name or a mismatched type.
        if (!modifiers.ContainsKey(attributeName))
        {
            Debug.LogWarning($"[AttributeManager] 属性 '{attributeName}' 不存在");
            return 0f;
        }

        AttributeModifierCollection collection = modifiers[attributeName];
        if (collection.attributeType != AttributeModifierType.Float)
        {
            Debug.LogError($"[AttributeManager] 属性 '{attributeName}' 不是浮点类型");
            return 0f;
        }

        float basePart = collection.BaseFloatValue;
        float additivePart = collection.GetAdditiveFloatSum();
        float multiplierPart = collection.GetMultiplier();

        // No rounding here. Example: base 2.5, additive +0.5 and one multiplier 0.8 give (2.5 +
        // 0.5) × 0.8 = 2.4.
        float result = (basePart + additivePart) * multiplierPart;
        return result;
    }

    /// <summary>
    /// 添加浮点 加法修改器
    /// </summary>
    public void AddFloatModifier(string attributeName, float value, string sourceId)
    {
        if (!ValidateAttributeModifierType(attributeName, AttributeModifierType.Float))
            return;

        // Float additive values go into a dictionary separate from the integer one, and the same
        // sourceId replaces its previous value.
        modifiers[attributeName].AddAdditiveFloatModifier(value, sourceId);
        OnAttributeChanged?.Invoke(attributeName, GetFloatAttribute(attributeName));
        Debug.Log($"[AttributeManager] 添加浮点加法修改器: {attributeName} +{value} (来源ID: {sourceId})");
    }

    /// <summary>
    /// 移除浮点 加法修改器
    /// </summary>
    public void RemoveFloatModifier(string attributeName, string sourceId)
    {
        if (!modifiers.ContainsKey(attributeName))
            return;

        modifiers[attributeName].RemoveAdditiveFloatModifier(sourceId);
        OnAttributeChanged?.Invoke(attributeName, GetFloatAttribute(attributeName));
        Debug.Log($"[AttributeManager] 移除浮点加法修改器: {attributeName} (来源ID: {sourceId})");
    }

    /// <summary>
    /// 添加浮点 乘法修改器
    /// </summary>
    public void AddFloatMultiplier(string attributeName, float multiplier, string sourceId)
    {
        if (!ValidateAttributeModifierType(attributeName, AttributeModifierType.Float))
            return;

        // This calls the same AddMultiplier as the integer path, so multipliers stack the same way
        // for both types.
        modifiers[attributeName].AddMultiplier(multiplier, sourceId);
        OnAttributeChanged?.Invoke(attributeName, GetFloatAttribute(attributeName));
        Debug.Log($"[AttributeManager] 添加浮点乘法修改器: {attributeName} x{multiplier} (来源ID: {sourceId})");
    }

    /// <summary>
    /// 移除浮点 乘法修改器
    /// </summary>
    public void RemoveFloatMultiplier(string attributeName, string sourceId)
    {
        if (!modifiers.ContainsKey(attributeName))
            return;

        modifiers[attributeName].RemoveMultiplier(sourceId);
        OnAttributeChanged?.Invoke(attributeName, GetFloatAttribute(attributeName));
        Debug.Log($"[AttributeManager] 移除浮点乘法修改器: {attributeName} (来源ID: {sourceId})");
    }

    #endregion

    #region 布尔属性处理

    /// <summary>
    /// 获取布尔属性的最终计算值（基础值 OR 任意修改器为 true）
    /// </summary>
    public bool GetBoolAttribute(string attributeName)
    {
        if (!modifiers.ContainsKey(attributeName))
        {
            Debug.LogWarning($"[AttributeManager] 属性 '{attributeName}' 不存在");
            return false;
        }

        AttributeModifierCollection collection = modifiers[attributeName];
        if (collection.attributeType != AttributeModifierType.Bool)
        {
            Debug.LogError($"[AttributeManager] 属性 '{attributeName}' 不是布尔类型");
            return false;
        }

        // A true base can never be switched off. False modifiers matter only when the base is
        // false, and then any single true modifier makes the result true.
        return collection.BaseBoolValue || collection.HasAnyBoolModifier();
    }

    /// <summary>
    /// 添加布尔修改器（同 sourceId 覆盖，不同 sourceId 则合并）
    /// </summary>
    public void AddBoolModifier(string attributeName, bool value, string sourceId)
    {
        if (!ValidateAttributeModifierType(attributeName, AttributeModifierType.Bool))
            return;

        // Storing false under a sourceId overwrites an earlier true from that same source, so a
        // source can withdraw its true without calling remove.
        modifiers[attributeName].AddBoolModifier(value, sourceId);
        OnAttributeChanged?.Invoke(attributeName, GetBoolAttribute(attributeName));
        Debug.Log($"[AttributeManager] 添加布尔修改器: {attributeName} = {value} (来源ID: {sourceId})");
    }

    /// <summary>
    /// 移除布尔修改器
    /// </summary>
    public void RemoveBoolModifier(string attributeName, string sourceId)
    {
        if (!modifiers.ContainsKey(attributeName))
            return;

        // Once the last true modifier is removed, the result falls back to the base value.
        modifiers[attributeName].RemoveBoolModifier(sourceId);
        OnAttributeChanged?.Invoke(attributeName, GetBoolAttribute(attributeName));
        Debug.Log($"[AttributeManager] 移除布尔修改器: {attributeName} (来源ID: {sourceId})");
    }

    #endregion

    #region 通用方法

    /// <summary>
    /// 验证属性是否存在且修饰器类型是否匹配
    /// </summary>
    private bool ValidateAttributeModifierType(string attributeName, AttributeModifierType expectedType)
    {
        // Used by every Add method. It logs and returns false, and the caller then returns without
        // touching any state.
        if (!modifiers.ContainsKey(attributeName))
        {
            Debug.LogError($"[AttributeManager] 属性 '{attributeName}' 不存在");
            return false;
        }

        if (modifiers[attributeName].attributeType != expectedType)
        {
            Debug.LogError($"[AttributeManager] 属性 '{attributeName}' 类型不匹配，期望: {expectedType}");
            return false;
        }

        return true;
    }

    /// <summary>
    /// 重置属性 - 清除所有当前修改器
    /// </summary>
    public void ResetAttribute(string attributeName)
    {
        if (!modifiers.ContainsKey(attributeName))
            return;

        // Clears all four modifier dictionaries of this attribute. The base value stays as it was
        // read at initialization.
        modifiers[attributeName].ClearAllModifiers();

        // The event uses the getter that matches the stored type, so listeners receive the reset
        // value boxed as the right type.
        if (modifiers[attributeName].attributeType == AttributeModifierType.Int)
        {
            OnAttributeChanged?.Invoke(attributeName, GetIntAttribute(attributeName));
        }
        else if (modifiers[attributeName].attributeType == AttributeModifierType.Float)
        {
            OnAttributeChanged?.Invoke(attributeName, GetFloatAttribute(attributeName));
        }
        else if (modifiers[attributeName].attributeType == AttributeModifierType.Bool)
        {
            OnAttributeChanged?.Invoke(attributeName, GetBoolAttribute(attributeName));
        }

        Debug.Log($"[AttributeManager] 重置属性: {attributeName}");
    }

    /// <summary>
    /// 获取属性的详细信息字符串（用于调试）
    /// </summary>
    public string GetAttributeInfo(string attributeName)
    {
        // An unknown name gets a readable message string rather than null.
        if (!modifiers.ContainsKey(attributeName))
            return $"属性 '{attributeName}' 不存在";

        return modifiers[attributeName].GetDebugInfo();
    }

    #endregion
}

#region 属性系统辅助类

/// <summary>
/// 属性修饰器集合 - 存储一个属性的基础值和所有修改器
/// </summary>
public class AttributeModifierCollection
{
    /// <summary>
    /// Base values for all three types are held here, but each AttributeManager getter reads only
    /// the one that matches attributeType.
    /// </summary>
    public string AttributeName { get; private set; }
    public AttributeModifierType attributeType { get; private set; }

    public int BaseIntValue { get; private set; }
    public float BaseFloatValue { get; private set; }
    public bool BaseBoolValue { get; private set; }

    // 加法修改器：sourceId -> value
    private Dictionary<string, int> additiveModifiers = new Dictionary<string, int>();
    /// <summary>
    /// Float additive modifiers are kept apart from the int ones, so each getter sums only its own
    /// type.
    /// </summary>
    private Dictionary<string, float> additiveFloatModifiers = new Dictionary<string, float>();

    // 乘法修改器：sourceId -> value（叠加模式：value = 1 + (value-1) 之和）
    private Dictionary<string, float> multipliers = new Dictionary<string, float>();

    // 布尔修改器：sourceId -> value
    private Dictionary<string, bool> boolModifiers = new Dictionary<string, bool>();

    /// <summary>
    /// Copies every base field from the definition. When the manager builds it, the two fields that
    /// do not match the type stay at 0, 0f or false.
    /// </summary>
    public AttributeModifierCollection(AttributeDefinition definition)
    {
        this.AttributeName = definition.attributeName;
        this.attributeType = definition.type;
        this.BaseIntValue = definition.baseIntValue;
        this.BaseFloatValue = definition.baseFloatValue;
        this.BaseBoolValue = definition.baseBoolValue;
    }

    /// <summary>
    /// 获取加法修改器总和
    /// </summary>
    public int GetAdditiveSum()
    {
        // The sum over an empty dictionary is 0, so an attribute with no additive modifiers keeps
        // its base. Enumerable.Sum on ints is checked, so totals past int.MaxValue throw
        // OverflowException.
        return additiveModifiers.Values.Sum();
    }

    /// <summary>
    /// 获取浮点加法修改器总和
    /// </summary>
    public float GetAdditiveFloatSum()
    {
        return additiveFloatModifiers.Values.Sum();
    }

    /// <summary>
    /// 获取乘法修改器总和（叠加模式）
    /// </summary>
    public float GetMultiplier()
    {
        // With no multipliers the factor is exactly 1, which is the same result the loop would
        // give.
        if (multipliers.Count == 0)
            return 1f;

        float result = 1f;
        foreach (float value in multipliers.Values)
        {
            // Each factor contributes only its excess over 1, so factors add rather than multiply:
            // 1.5 and 1.5 give 2.0, not 2.25. The total can reach zero or go negative: 0.5 and 0.5
            // give 0, and 0.2 and 0.2 give -0.6.
            result += (value - 1f);
        }
        return result;
    }

    /// <summary>
    /// 检查是否有任意布尔修改器为 true
    /// </summary>
    public bool HasAnyBoolModifier()
    {
        // Any over an empty set is false, so when there are no modifiers the base alone decides.
        return boolModifiers.Values.Any(v => v);
    }

    public void AddAdditiveModifier(int value, string sourceId)
    {
        // Indexer assignment inserts or replaces, which gives every Add method here its
        // one-value-per-sourceId rule.
        additiveModifiers[sourceId] = value;
    }

    public void RemoveAdditiveModifier(string sourceId)
    {
        // Dictionary.Remove returns false for a missing key rather than throwing, so removing the
        // same source twice does nothing the second time.
        additiveModifiers.Remove(sourceId);
    }

    public void AddAdditiveFloatModifier(float value, string sourceId)
    {
        additiveFloatModifiers[sourceId] = value;
    }

    public void RemoveAdditiveFloatModifier(string sourceId)
    {
        additiveFloatModifiers.Remove(sourceId);
    }

    public void AddMultiplier(float value, string sourceId)
    {
        multipliers[sourceId] = value;
    }

    public void RemoveMultiplier(string sourceId)
    {
        multipliers.Remove(sourceId);
    }

    public void AddBoolModifier(bool value, string sourceId)
    {
        boolModifiers[sourceId] = value;
    }

    public void RemoveBoolModifier(string sourceId)
    {
        boolModifiers.Remove(sourceId);
    }

    public void ClearAllModifiers()
    {
        additiveModifiers.Clear();
        additiveFloatModifiers.Clear();
        multipliers.Clear();
        boolModifiers.Clear();
    }

    public string GetDebugInfo()
    {
        string info = $"属性: {AttributeName} ({attributeType})\n";

        if (attributeType == AttributeModifierType.Int)
        {
            info += $"基础值: {BaseIntValue}\n";
            // Entries are listed in dictionary enumeration order, which is not guaranteed to match
            // the order they were added.
            info += $"加法区: {string.Join(", ", additiveModifiers.Select(kv => $"{kv.Key}:+{kv.Value}"))}\n";
            info += $"乘法区: {string.Join(", ", multipliers.Select(kv => $"{kv.Key}:x{kv.Value}"))}\n";
            // This repeats the manager's integer formula, so the printed final value matches what
            // GetIntAttribute returns.
            info += $"最终值: {Mathf.RoundToInt((BaseIntValue + GetAdditiveSum()) * GetMultiplier())}";
        }
        else if (attributeType == AttributeModifierType.Float)
        {
            info += $"基础值: {BaseFloatValue}\n";
            info += $"加法区: {string.Join(", ", additiveFloatModifiers.Select(kv => $"{kv.Key}:+{kv.Value}"))}\n";
            info += $"乘法区: {string.Join(", ", multipliers.Select(kv => $"{kv.Key}:x{kv.Value}"))}\n";
            info += $"最终值: {(BaseFloatValue + GetAdditiveFloatSum()) * GetMultiplier()}";
        }
        else if (attributeType == AttributeModifierType.Bool)
        {
            info += $"基础值: {BaseBoolValue}\n";
            info += $"修改器: {string.Join(", ", boolModifiers.Select(kv => $"{kv.Key}:{kv.Value}"))}\n";
            info += $"最终值: {BaseBoolValue || HasAnyBoolModifier()}";
        }

        return info;
    }
}

/// <summary>
/// 属性定义 - 用于初始化属性时的参数
/// </summary>
public class AttributeDefinition
{
    public string attributeName;
    public AttributeModifierType type;
    public int baseIntValue;
    public float baseFloatValue;
    public bool baseBoolValue;
}

#endregion

/*
 * Builds pools in the PoolManager from a list of configuration assets, at Awake, at Start or on a
 * manual Initialize call, as the timing setting chooses. Initialize first validates every asset
 * and only reports what it finds, then walks each asset's configs, creates a pool for each valid
 * one and counts the successes. The isInitialized flag turns later calls into no-ops until Cleanup
 * resets it. Cleanup, or destruction during play, clears every pool the manager holds. Every
 * problem goes through HandleError, which logs a warning and lets the run go on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Initializer for the pooling system. Place in a persistent scene and configure.
/// Manages initialization, configuration, and error handling for GameObject pools.
/// </summary>
public class PoolInitializer : MonoBehaviour
{
    /// <summary>
    /// Policy for handling failures during pool initialization
    /// </summary>
    public enum FailureBehavior
    {
        /// <summary>Skip and continue with remaining pools</summary>
        Ignore,
        /// <summary>Log warning and continue</summary>
        LogWarning,
        /// <summary>Log error and continue</summary>
        LogError,
        /// <summary>Throw exception and stop initialization</summary>
        ThrowException
    }

    /// <summary>
    /// Timing options for when to initialize pools
    /// </summary>
    public enum InitializeTiming
    {
        /// <summary>Initialize during Awake (before most Start methods)</summary>
        Awake,
        /// <summary>Initialize during Start (after Awake)</summary>
        Start,
        /// <summary>Manual initialization via Initialize() method</summary>
        Manual
    }

    /// <summary>
    /// Several assets may be listed, and null entries are skipped during both validation and
    /// creation.
    /// </summary>
    [Header("配置 (支持多资产)")]
    [SerializeField] private System.Collections.Generic.List<PoolConfigurationAsset> configAssets = new System.Collections.Generic.List<PoolConfigurationAsset>();

    [Header("初始化设置")] 
    [Tooltip("初始化时机")]
    [SerializeField] private InitializeTiming timing = InitializeTiming.Awake;
    [Tooltip("显示初始化日志")]
    [SerializeField] private bool showLog;

    [Header("状态")]
    [SerializeField] private bool isInitialized = false;
    [SerializeField] private int initializedCount = 0;

    private void Awake()
    {
        // Replaces a null list with an empty one before any initialization path reads it.
        EnsureConfigAssetsList();
        if (timing == InitializeTiming.Awake)
        {
            Initialize();
        }
    }

    private void Start()
    {
        // With Manual timing neither Awake nor Start initializes, so some caller must invoke
        // Initialize.
        if (timing == InitializeTiming.Start)
        {
            Initialize();
        }
    }

    /// <summary>
    /// Public method to initialize pools manually.
    /// Safe to call multiple times (will skip if already initialized).
    /// </summary>
    public void Initialize()
    {
        if (isInitialized)
        {
            if (showLog)
                Debug.LogWarning("[PoolInitializer] 池已经初始化过了");
            return;
        }

        // These early returns leave isInitialized false, so a later call can retry once assets or
        // the manager exist.
        if (configAssets == null || configAssets.Count == 0)
        {
            HandleError("没有可用的配置资产 (configAssets 为空)。");
            return;
        }

        if (PoolManager.Instance == null)
        {
            HandleError("PoolManager实例未找到");
            return;
        }

        // Pre-validate all configurations
        var allValidationErrors = new System.Collections.Generic.List<string>();
        // Counts every config slot, including null and invalid ones, so the final log can read 3 /
        // 5 when two entries were skipped.
        int totalConfigs = 0;
        foreach (var asset in configAssets)
        {
            if (asset == null) continue;
            var (ok, errors) = asset.ValidateAll();
            totalConfigs += asset.poolConfigs?.Count ?? 0;
            if (!ok)
            {
                // Each message is prefixed with its asset name, so errors from several assets can
                // be told apart.
                allValidationErrors.AddRange(errors.Select(e => $"[{asset.name}] {e}"));
            }
        }

        if (allValidationErrors.Count > 0)
        {
            foreach (var error in allValidationErrors)
            {
                HandleError(error);
            }
            // Continue anyway - validation found issues
        }

        // Reset here so the count reflects only this run.
        initializedCount = 0;
        foreach (var asset in configAssets)
        {
            if (asset == null) continue;
            if (asset.poolConfigs == null || asset.poolConfigs.Count == 0)
            {
                if (showLog)
                    Debug.LogWarning($"[PoolInitializer] 资产没有配置: {asset.name}");
                continue;
            }

            foreach (var config in asset.poolConfigs)
            {
                // Null or invalid configs are skipped with an optional warning and do not count
                // toward initializedCount.
                if (config == null || !config.IsValid())
                {
                    if (showLog)
                        Debug.LogWarning($"[PoolInitializer] 跳过无效配置 (来自 {asset.name}): {config?.poolName ?? "(null)"}");
                    continue;
                }

                try
                {
                    // The GameObject and Component types both go through CreateGameObjectPool with
                    // the same prefab, config and tags. A name already held by the manager makes
                    // that call throw, and the catch below reports it.
                    switch (config.poolType)
                    {
                        case PoolConfigurationAsset.PoolType.GameObject:
                            PoolManager.Instance.CreateGameObjectPool(
                                config.poolName,
                                config.prefab,
                                config.config,
                                config.tags
                            );
                            break;

                        case PoolConfigurationAsset.PoolType.Component:
                            PoolManager.Instance.CreateGameObjectPool(
                                config.poolName,
                                config.prefab,
                                config.config,
                                config.tags
                            );
                            break;

                        case PoolConfigurationAsset.PoolType.Custom:
                            if (showLog)
                                Debug.LogWarning($"[PoolInitializer] 自定义池类型需要手动创建: {config.poolName} (来自 {asset.name})");
                            // This continue applies to the enclosing foreach, so custom configs
                            // skip both the success count and the log line.
                            continue;
                    }

                    // Reached only when a pool was created without throwing.
                    initializedCount++;
                    if (showLog && config.enableDebugLog)
                    {
                        Debug.Log($"[PoolInitializer] 初始化池: {config.poolName} (来自 {asset.name})");
                    }
                }
                catch (Exception e)
                {
                    // A failing pool is reported, and the loop goes on with the next config.
                    HandleError($"初始化池 '{config.poolName}' 失败: {e.Message}");
                }
            }
        }

        // Set even when some or all pools failed, so Initialize will not retry them.
        isInitialized = true;

        if (showLog)
        {
            Debug.Log($"[PoolInitializer] 池初始化完成: {initializedCount} / {totalConfigs} (资产数: {configAssets.Count})");
        }
    }

    /// <summary>
    /// Clean up all pools (useful for testing or scene transitions).
    /// </summary>
    public void Cleanup()
    {
        if (!isInitialized)
            return;

        if (PoolManager.Instance != null)
        {
            // Clears every pool the manager holds, not only those this component created.
            PoolManager.Instance.ClearAllPools();
        }

        isInitialized = false;
        initializedCount = 0;

        if (showLog)
            Debug.Log("[PoolInitializer] 池已清理");
    }

    private void HandleError(string message)
    {
        // 池初始化过程中如出错，仅记录警告并继续
        Debug.LogWarning($"[PoolInitializer] {message}");
    }

    private void OnDestroy()
    {
        // Runs only during play, so destruction outside play mode leaves the manager alone.
        if (isInitialized && Application.isPlaying)
        {
            Cleanup();
        }
    }

    private void EnsureConfigAssetsList()
    {
        if (configAssets == null)
        {
            configAssets = new System.Collections.Generic.List<PoolConfigurationAsset>();
        }
    }
}

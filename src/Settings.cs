using UnityEngine;

/// <summary>
/// 游戏全局设置类
/// 集中管理游戏中涉及美术和玩法的静态配置参数
/// </summary>
public class Settings : MonoBehaviour
{
    #region 淡入淡出效果设置

    /// <summary>
    /// 黑幕淡入淡出持续时间（秒）
    /// </summary>
    public const float transitionFadeDuration = 0.2f;

    /// <summary>
    /// 进度条等待时间（秒）
    /// </summary>
    public const float transitionLoadingDuration = 0.1f;

    /// <summary>
    /// 进度条每步的动画时间下限（秒）
    /// </summary>
    public const float transitionSliderPerStepMin = 0.2f;

    /// <summary>
    /// 进度条每步的动画时间上限（秒）
    /// </summary>
    public const float transitionSliderPerStepMax = 0.4f;

    /// <summary>
    /// 进度条每步等待时间下限（秒）
    /// </summary>
    public const float transitionSliderPerStepWaitTimeMin = 0.02f;

    /// <summary>
    /// 进度条每步等待时间上限（秒）
    /// </summary>
    public const float transitionSliderPerStepWaitTimeMax = 0.3f;

    /// <summary>
    /// 阳光生成持续时间（秒）
    /// </summary>
    public const float createSunDuration = 0.5f;

    /// <summary>
    /// 阳光消失时间（秒）
    /// </summary>
    public const float sunDisappearTime = 8f;

    /// <summary>
    /// 阳光收集移动持续时间（秒）
    /// </summary>
    public const float sunCollectMoveDuration = 0.5f;

    /// <summary>
    /// 阳光弹出持续时间（秒）
    /// </summary>
    public const float sunPopDuration = 0.7f;

    /// <summary>
    /// 阳光闪烁持续时间（秒）
    /// </summary>
    public const float sunFlashDuration = 4f;

    /// <summary>
    /// 阳光闪烁间隔（秒）
    /// </summary>
    public const float sunFlashInterval = 0.3f;

    /// <summary>
    /// 阳光最终淡出持续时间（秒）
    /// </summary>
    public const float sunFinalFadeDuration = 0.25f;

    /// <summary>
    /// 触发器高亮显示持续时间（秒）
    /// </summary>
    public static float TriggerHighlightDuration = 0.2f;

    /// <summary>
    /// 淡入淡出效果相关设置
    /// </summary>
    public static class Fade
    {
        /// <summary>
        /// 黑幕全屏淡入淡出持续时间（秒）
        /// 用于 BlackScreenFade 的 FadeIn/FadeOut 方法
        /// </summary>
        public static float BlackScreenFadeDuration = 0.3f;

        /// <summary>
        /// 物体显示/隐藏淡入淡出持续时间（秒）
        /// 用于 UI 元素、目标标记等单个物体的透明度变化
        /// </summary>
        public static float InstanceFadeDuration = 0.1f;

        /// <summary>
        /// 预制件过场动画淡入淡出持续时间（秒）
        /// 用于 Transition 系统的预制件生命周期（Spawn → Flash → Consume → Destroy）
        /// </summary>
        public static float PrefabTransitionFadeDuration = 0.2f;
    }

    #endregion

    #region 画中画偏移设置

    /// <summary>
    /// 排序偏移预设值
    /// 通过 Y 轴偏移量控制不同物体类型的渲染优先级
    /// </summary>
    public static class SortingOffset
    {
        /// <summary>
        /// 子弹偏移 - 优先级最高，显示在最前面
        /// </summary>
        public static readonly Vector3 Bullet = new Vector3(0f, -0.005f, 0f);

        /// <summary>
        /// 植物偏移 - 保持默认位置
        /// </summary>
        public static readonly Vector3 Plant = new Vector3(0f, 0f, 0f);

        /// <summary>
        /// 僵尸偏移 - 优先级低于植物和子弹，显示在植物后面
        /// </summary>
        public static readonly Vector3 Zombie = new Vector3(0f, -0.003f, 0f);

        /// <summary>
        /// 可掉落物偏移 - 优先级仅低于子弹，显示在僵尸和植物前面
        /// </summary>
        public static readonly Vector3 DropItem = new Vector3(0f, -0.008f, 0f);

        /// <summary>
        /// 护盾偏移 - 专门用于台桌背景的盾牌，
        /// </summary>
        public static readonly Vector3 Shield = new Vector3(0f, -0.004f, 0f);
        /// <summary>
        /// 默认偏移
        /// </summary>
        public static readonly Vector3 Default = Vector3.zero;

        /// <summary>
        /// 获取指定类型的偏移值
        /// </summary>
        /// <param name="type">排序类型</param>
        /// <returns>对应的偏移向量</returns>
        public static Vector3 GetOffset(SortingType type)
        {
            // Smaller (more negative) Y is drawn further in front, so the order from front to back
            // is DropItem -0.008, Bullet -0.005, Shield -0.004, Zombie -0.003, Plant 0. Unlisted
            // types fall through to Default, which is zero like Plant.
            switch (type)
            {
                case SortingType.Bullet:
                    return Bullet;
                case SortingType.Plant:
                    return Plant;
                case SortingType.Zombie:
                    return Zombie;
                case SortingType.DropItem:
                    return DropItem;

                case SortingType.Shield:
                    return Shield;
                default:
                    return Default;
            }
        }
    }
    #endregion

    #region 色彩设置

    /// <summary>
    /// 游戏中使用的色彩配置
    /// </summary>
    public static class ColorSettings
    {
        /// <summary>
        /// 红色
        /// </summary>
        public static Color redColor = Color.red;

        /// <summary>
        /// 绿色
        /// </summary>
        public static Color greenColor = Color.green;

        /// <summary>
        /// 蓝色
        /// </summary>
        public static Color blueColor = Color.blue;

        /// <summary>
        /// 金色
        /// </summary>
        public static Color goldenColor = new Color(0.63f, 0.56f, 0.40f);
    }

    #endregion

    #region 步数系统设置

    /// <summary>
    /// 步数系统配置
    /// </summary>
    public static class Step
    {
        /// <summary>
        /// 初始步数上限（总步数最大值）
        /// </summary>
        public static int initialStepCount = 10;
    }

    /// <summary>
    /// 存在房间存储中的默认物品数量
    /// </summary>
    public static class InitSessionItemCount
    {
        /// <summary>
        /// 宇宙残片的存储的默认数量
        /// </summary>
        public static int cosmicFragment = 200;
    }
    #endregion

    /// <summary>
    /// 战斗场景设置
    /// </summary>
    public static class Battle
    {
        /// <summary>
        /// 胜利后等待时间
        /// </summary>
        public static float VictoryWaitTime = 1f;

        /// <summary>
        /// 失败后重新开始等待时间
        /// </summary>
        public static float DefeatWaitTime = 1f;

        /// <summary>
        /// 战斗场景加载后等待时间
        /// </summary>
        public static float BattleSceneLoadWaitTime = 0.3f;

        /// <summary>
        /// 战斗场景淡入后等待时间
        /// </summary>
        public static float BattleStartTransitionTime = 0.5f;
    }

    /// <summary>
    /// WorldEntityController 飞行逻辑相关设置
    /// </summary>
    public static class WorldEntity
    {
        /// <summary>
        /// 重力爆炸延迟时间（秒）
        /// 触发重力效果后，到爆炸效果播放的时间间隔
        /// </summary>
        public static float ExplodeDelay = 0.1f;

        /// <summary>
        /// 移动速度倍增系数
        /// 实际移动速度 = (baseSpeed × moveSpeedMultiplier) × speedValue
        /// 用于全局调整可被Buff影响的实体的移动速度
        /// </summary>
        public static float MoveSpeedMultiplier = 1f;
    }

    /// <summary>
    /// 可被Buff影响的实体的初始速度Buff相关设置
    /// </summary>
    public static class InitialSpeedBuff
    {
        /// <summary>
        /// 是否使用名称池随机抽取
        /// </summary>
        public static bool UseNamePool = false;

        /// <summary>
        /// 初始速度Buff名称池
        /// </summary>
        public static readonly string[] NamePool = new string[]
        {
            "工作狂",
            "加班族",
            "效率达人",
            "工作生活节奏",
            "慢工出细活",
        };

        /// <summary>
        /// 随机生成倍率的下限
        /// </summary>
        public static float MinMultiplier = 0.8f;

        /// <summary>
        /// 随机生成倍率的上限
        /// </summary>
        public static float MaxMultiplier = 1.3f;

        /// <summary>
        /// 工作狂阈值（倍率≥此值为工作狂）
        /// </summary>
        public static float WorkaholicThreshold = 1.2f;

        /// <summary>
        /// 加班族阈值（倍率≥此值且&lt;工作狂阈值为加班族）
        /// </summary>
        public static float OverworkerThreshold = 1.05f;

        /// <summary>
        /// 效率达人阈值（倍率≥此值且&lt;加班族阈值为效率达人）
        /// </summary>
        public static float EfficientThreshold = 1.0f;

        /// <summary>
        /// 慢工出细活阈值（倍率&lt;此值为慢工出细活）
        /// </summary>
        public static float CalmThreshold = 0.95f;
    }

    /// <summary>
    /// 掉落物名称设置
    /// </summary>
    public static class ItemName
    {
        /// <summary>
        /// 宇宙残片名称
        /// </summary>
        public static string cosmicFragmentName = "CosmicFragment";
    }

    /// <summary>
    /// 交互按钮的显示与禁用设置
    /// </summary>
    public static class InteractionButton
    {
        /// <summary>
        /// Minimum time between two accepted clicks on an interaction button, 0.5 seconds.
        /// </summary>
        public const float clickCooldownDuration = 0.5f;
    }

    /// <summary>
    /// SeedKey 字典的 Key 常量
    /// 避免在代码中直接使用字符串，防止打字错误
    /// </summary>
    public static class SeedKey
    {
        /// <summary>
        /// GetTheTransitionGrant 函数中的赋予所有缺失物品的选项
        /// - true: 不管随机数结果是什么，都赋予所有缺失物品
        /// - false: 使用随机数决定是否赋予
        /// </summary>
        public const string grantAllMissingFromRandomPath = "GrantAllMissingFromRandomPath";

        /// <summary>
        /// StartBattleEvent 中的直接赋予祝福次数修改选项
        /// - true: 不管随机数结果是什么，都创建一个Priority=100, permission=2, strength=3, 
        ///   InfiniteDuration=true, isNegative=false 的 CountAttackBuff
        /// - false: 使用随机数决定是否创建
        /// </summary>
        public const string directBlessingModification = "DirectBlessingMod";
    }

    /// <summary>
    /// 队伍设置
    /// </summary>
    public static class Team
    {
        /// <summary>
        /// 队伍组建时最多能添加的角色数量
        /// </summary>
        public const int maxTeamSize = 4;
    }

    /// <summary>
    /// 僵尸相关设置
    /// </summary>
    public static class Zombie
    {
        /// <summary>
        /// 僵尸消失动画持续时间
        /// </summary>
        public const float zombieDisappearDuration = 1f;

        /// <summary>
        /// 僵尸消失动画播放前的等待时间
        /// </summary>
        public const float zombieDisappearDelayTime = 1.5f;
    }
}

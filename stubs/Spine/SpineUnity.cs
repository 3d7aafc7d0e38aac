// Stand-in for Spine's Unity runtime (namespace Spine.Unity): SkeletonDataAsset, SkeletonRenderer, SkeletonMecanim.
using UnityEngine;

namespace Spine.Unity
{
    /// <summary>An exported skeleton: its data holds the skins that Engine.SetSkins names.</summary>
    public partial class SkeletonDataAsset : ScriptableObject
    {
        internal readonly SkeletonData data = new SkeletonData();
    }

    public partial class SkeletonRenderer : MonoBehaviour
    {
        [SerializeField] private SkeletonDataAsset skeletonDataAsset;
        private Skeleton skeleton;

        // Built on first use from the asset's data, or from empty data without an asset.
        public Skeleton Skeleton
        {
            get
            {
                Initialize(false, false);
                return skeleton;
            }
        }

        public virtual void Initialize(bool overwrite, bool quiet)
        {
            if (skeleton != null && !overwrite) return;
            skeleton = new Skeleton(skeletonDataAsset != null ? skeletonDataAsset.data : new SkeletonData());
        }
    }

    public partial class SkeletonMecanim : SkeletonRenderer
    {
    }
}

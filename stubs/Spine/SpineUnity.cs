// Stand-in for Spine's Unity runtime (namespace Spine.Unity): SkeletonRenderer, SkeletonMecanim.
using UnityEngine;

namespace Spine.Unity
{
    public partial class SkeletonRenderer : MonoBehaviour
    {
        private Skeleton skeleton;

        // Built on first use with empty data, so lookups return null instead of throwing.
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
            skeleton = new Skeleton(new SkeletonData());
        }
    }

    public partial class SkeletonMecanim : SkeletonRenderer
    {
    }
}

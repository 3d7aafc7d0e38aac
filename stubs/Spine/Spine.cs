// Stand-in for Spine's runtime (namespace Spine): Skeleton, SkeletonData, Bone, Slot, SlotData, Skin, ExposedList.
using System.Collections.Generic;

namespace Spine
{
    public partial class ExposedList<T>
    {
        public T[] Items = new T[0];
        public int Count;
    }

    public partial class Skeleton
    {
        internal readonly ExposedList<Bone> bones = new ExposedList<Bone>();

        internal Skeleton(SkeletonData data)
        {
            Data = data;
        }

        public SkeletonData Data { get; }
        public ExposedList<Slot> Slots { get; } = new ExposedList<Slot>();
        public float A { get; set; } = 1f;
        public Skin Skin { get; private set; }

        /// <summary>
        /// A null boneName here returns null or a bone whose name is null, as FindSlot and FindSkin
        /// do, while Spine's Find methods throw ArgumentNullException.
        /// </summary>
        public Bone FindBone(string boneName)
        {
            for (int i = 0; i < bones.Count; i++)
                if (bones.Items[i].name == boneName) return bones.Items[i];
            return null;
        }

        public Slot FindSlot(string slotName)
        {
            for (int i = 0; i < Slots.Count; i++)
                if (Slots.Items[i].Data.Name == slotName) return Slots.Items[i];
            return null;
        }

        /// <summary>
        /// This stub only stores the skin; Spine's SetSkin also sets the slots' attachments from
        /// the new skin.
        /// </summary>
        public void SetSkin(Skin newSkin)
        {
            Skin = newSkin;
        }

        // The stand-in keeps no attachments or setup pose, so there is nothing to reset.
        public void SetSlotsToSetupPose()
        {
        }
    }

    public partial class SkeletonData
    {
        internal readonly List<Skin> skins = new List<Skin>();

        public Skin DefaultSkin { get; internal set; }

        public Skin FindSkin(string skinName)
        {
            foreach (Skin s in skins)
                if (s.Name == skinName) return s;
            return null;
        }
    }

    public partial class Bone
    {
        // Kept as a field behind Rotation, so reflection finds it under either name.
        internal float rotation;
        internal string name;

        public float WorldX { get; set; }
        public float WorldY { get; set; }
        public float Rotation { get => rotation; set => rotation = value; }
    }

    public partial class SlotData
    {
        public string Name { get; set; }
    }

    public partial class Slot
    {
        public SlotData Data { get; set; }
        public Bone Bone { get; set; }
    }

    public partial class Skin
    {
        private readonly List<SkinEntry> attachments = new List<SkinEntry>();

        /// <summary>
        /// A null name is kept here, while Spine's Skin constructor throws ArgumentNullException.
        /// </summary>
        public Skin(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public ICollection<SkinEntry> Attachments => attachments;

        public void AddSkin(Skin skin)
        {
            foreach (SkinEntry entry in skin.attachments)
            {
                int index = attachments.FindIndex(e => e.SlotIndex == entry.SlotIndex && e.Name == entry.Name);
                if (index >= 0) attachments[index] = entry;
                else attachments.Add(entry);
            }
        }

        public partial struct SkinEntry
        {
            public int SlotIndex { get; set; }
            public string Name { get; set; }
        }
    }
}

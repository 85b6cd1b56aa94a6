// Stand-in for the Spine runtime (Spine, Spine.Unity): skeleton data listing its animations and a UI
// skeleton whose animation state keeps what each track was set to play; nothing is drawn.
using System.Collections.Generic;

namespace Spine
{
    public class Animation
    {
        public string Name { get; }
        public float Duration { get; }
        public Animation(string name, float duration) { Name = name; Duration = duration; }
    }

    public class SkeletonData
    {
        public List<Animation> Animations { get; } = new List<Animation>();
    }

    public class TrackEntry
    {
        public int TrackIndex { get; internal set; }
        public Animation Animation { get; internal set; }
        public bool Loop { get; internal set; }
    }

    public class AnimationState
    {
        readonly Dictionary<int, TrackEntry> tracks = new Dictionary<int, TrackEntry>();

        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop) =>
            tracks[trackIndex] = new TrackEntry { TrackIndex = trackIndex, Animation = animation, Loop = loop };

        public TrackEntry GetCurrent(int trackIndex) => tracks.TryGetValue(trackIndex, out var entry) ? entry : null;
    }
}

namespace Spine.Unity
{
    public class SkeletonDataAsset : UnityEngine.ScriptableObject
    {
        public SkeletonData skeletonData = new SkeletonData();
        public SkeletonData GetSkeletonData(bool quiet) => skeletonData;
    }

    public class SkeletonGraphic : UnityEngine.UI.MaskableGraphic
    {
        public SkeletonDataAsset skeletonDataAsset;
        AnimationState state;
        // Made on first use, so that a copy made by Instantiate plays on its own.
        public AnimationState AnimationState => state ??= new AnimationState();
    }
}

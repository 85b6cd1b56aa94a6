/*
 * Event arguments telling, for one ad placement, whether the viewer earned the reward.
 */
using System;

namespace AdiveryUnity {
    public class AdiveryReward : EventArgs {
        public string PlacementId;
        public bool IsRewarded;
    }
}

/*
 * Event arguments giving the ad placement and the reason a request failed.
 */
using System;

namespace AdiveryUnity {
    public class AdiveryError : EventArgs {
        public string PlacementId;
        public string Reason;
    }
}

/*
 * Match settings: an integer default mode, plus float lists of margins and waiting deadlines.
 */
using System.Collections.Generic;

public class GameMatch {
    public int defaultMode;
    public List<float> margins, waitingDeadlines;
}

/*
 * Outcome of a match: a tower result and a board result of string-keyed integers.
 */
using System.Collections.Generic;

public class MatchResult {
    public Result<Tower> tower;
    public Result<Dictionary<string, int>> board;
}

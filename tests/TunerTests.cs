// The tuning mode's genetic search: how a recorded shot's path is scored, and the bounds mutation keeps.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Chromosome = TunerPlayer.Chromosome;

public class TunerTests
{
    static float Error(Vector3[] path, Vector3[] expected, Vector3? final)
    {
        var states = path.Select((p, i) => { var s = new ObjectState { tm = i }; s.SetPosition(p); return s; }).ToList();
        var evaluate = typeof(TunerPlayer).GetMethod("EvaluateExpectedPath", BindingFlags.Instance | BindingFlags.NonPublic);
        return (float)evaluate.Invoke(new GameObject("tuner").AddComponent<TunerPlayer>(), new object[] { states, expected, final });
    }

    [Fact]
    public void AnExpectedPathIsScoredByItsPointsDistancesAlongTheRecordedPathInOrderAndByTheFinalPosition()
    {
        var path = new[] { new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(10, 10, 0) };
        Assert.Equal(3, Error(path, new[] { new Vector3(5, 1, 0), new Vector3(10, 5, 0) }, new Vector3(10, 12, 0)), 4);
        // A point the ball has already passed is measured from where the search along the path stands.
        Assert.Equal(5, Error(path, new[] { new Vector3(10, 5, 0), new Vector3(5, 1, 0) }, null), 4);
    }

    [Fact]
    public void MutationsKeepEveryGeneWithinItsBounds()
    {
        UnityEngine.Random.InitState(7);
        var genes = new List<Chromosome>();
        for (var i = 0; i < 200; i++)
        {
            genes.Add(Chromosome.Mutate(Chromosome.Default()));
            genes.Add(Chromosome.MinorMutate(genes[^1]));
        }
        foreach (var c in genes)
        {
            Assert.All(new[] { c.ballMass, c.ballDrag, c.ballAngDrag }, v => Assert.InRange(v, 0, 2.5f));
            Assert.All(new[] { c.ballMat, c.bedMat, c.cushionMat }, m => Assert.InRange(m.staticFriction, 0, 4));
            Assert.All(new[] { c.ballMat, c.bedMat, c.cushionMat }, m => Assert.InRange(m.dynamicFriction, 0, 4));
            Assert.All(new[] { c.ballMat, c.cushionMat }, m => Assert.InRange(m.bounciness, 0, 1));
            Assert.Equal(0, c.bedMat.bounciness);
        }
        Assert.True(genes.Select(c => c.ballMass).Distinct().Count() > 10, "mutation changes the genes");
        // A combine mode is drawn anew at the mutation chance (0.35) only: most keep the default's.
        Assert.InRange(genes.Where((c, i) => i % 2 == 0).Count(c => c.ballMat.frictionCombine == PhysicMaterialCombine.Multiply), 130, 200);
    }
}

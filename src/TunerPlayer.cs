/*
 * Tunes the ball, bed and cushion physics with a genetic algorithm by replaying recorded shots and
 * scoring how far the simulated ball paths stray from the expected ones. Start loads the shot
 * records (writing a sample file first if none exists) and builds the first population. The game
 * then drives a cycle per shot: Ready places the balls and applies the current chromosome,
 * RunAiming fires the recorded shot, and Complete scores the tracked paths. After the last record
 * a chromosome's errors are summed into its fitness. After the last chromosome, NextGeneration
 * selects and breeds a new population.
 */
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class TunerPlayer : Player
{
	/// <summary>
	/// One recorded shot: the cue impulse and spin, where the balls start, and the points each ball
	/// is expected to pass.
	/// </summary>
	[System.Serializable]
	public class TuningRecord {
		public Vector3 impulse;
		public Vector3 spin;
		/// <summary>
		/// Starting position of each ball on the table; keys are cast to int to index the balls
		/// array, so their numeric values must match that array's order.
		/// </summary>
		public Dictionary<Ball,Vector3> balls;
		/// <summary>
		/// Points each ball should pass through, in order; only balls listed here add to the error.
		/// </summary>
		public Dictionary<Ball, Vector3[]> expected;
		/// <summary>
		/// Optional resting position per ball, added to the error when present.
		/// </summary>
		public Dictionary<Ball, Vector3> final;
	}

	[System.Serializable]
	public class TuningData {
		public TuningRecord[] records;
	}

	/// <summary>
	/// One candidate set of physics parameters plus its score; new instances get the next id from a
	/// shared static counter.
	/// </summary>
	public class Chromosome {
		private static int idCounter = 0;
		public int id;
		public Chromosome() {
			idCounter += 1;
			id = idCounter;
		}
		/// <summary>
		/// Summed path error over all records, so lower is better; Infinity means not yet
		/// evaluated, which also sorts such chromosomes last.
		/// </summary>
		public float fitness = Mathf.Infinity;
		/// <summary>
		/// Error per tuning record for this chromosome, in record order; Complete sums it into
		/// fitness once every record has run.
		/// </summary>
		public List<float> fitnessRecords = new List<float>();
		public float ballMass;
		public float ballDrag;
		public float ballAngDrag;
		public PhysicMaterial ballMat;
		public PhysicMaterial bedMat;
		public PhysicMaterial cushionMat;
		/// <summary>
		/// Nudges a value with probability mutationChance: adds a uniform offset in ±0.15 and
		/// clamps it, so 0.95 with max 1 can become 1.0 but never 1.1.
		/// </summary>
		static float MutateMinorFloat(
			float value,
			float mutationChance,
			float min = 0,
			float max = 4) {
			var randVal = Random.Range(0f, 1f);
			if (randVal >= mutationChance) {
				return value;
			}
			return Mathf.Clamp(
				value + Random.Range(-0.15f, 0.15f),
				min,
				max);
		}

		/// <summary>
		/// With probability mutationChance replaces the value with a fresh uniform pick from min to
		/// max, with no link to the old value.
		/// </summary>
		static float MutateFloat(
			float value,
			float mutationChance,
			float min = 0,
			float max = 4) {
			var randVal = Random.Range(0f, 1f);
			if (randVal >= mutationChance) {
				return value;
			}
			return Random.Range(min, max);
		}
		/// <summary>
		/// The int overload of Random.Range excludes its upper bound, so a mutation picks one of
		/// the combine modes 0 to 3.
		/// </summary>
		static PhysicMaterialCombine MutatePhysicMaterialCombine(
			PhysicMaterialCombine value,
			float mutationChance) {
			var randVal = Random.Range(0f, 1f);
			if (randVal < mutationChance) {
				return (PhysicMaterialCombine)Random.Range(0, 4);
			}
			return value;
		}

		/// <summary>
		/// Picks one parent's gene, favouring the fitter one: g1 wins with chance 2/3 when f1 is
		/// lower, 1/3 when higher and 1/2 on a tie, including two unevaluated Infinity parents.
		/// </summary>
		static T CrossoverProb<T>(
			T g1,
			T g2,
			float f1,
			float f2) {

			float prob = 0.5f;
			if (f1 < f2) {
				prob = 2f / 3f;
			}
			else if (f1 == f2) {
				prob = 0.5f;
			}
			else {
				prob = 1f / 3f;
			}

			var randVal = Random.Range(0f, 1f);
			if (randVal < prob) {
				return g1;
			}
			return g2;
		}

		/// <summary>
		/// Small-step mutation of a clone, with a 0.2 chance per float; combine modes are left
		/// unchanged.
		/// </summary>
		public static Chromosome MinorMutate(Chromosome c) {
			float mutationChance = 0.2f;
			Chromosome newC = Chromosome.Clone(c);
			newC.ballMass = MutateMinorFloat(newC.ballMass, mutationChance, 0, 2.5f);
			newC.ballDrag = MutateMinorFloat(newC.ballDrag, mutationChance, 0, 2.5f);
			newC.ballAngDrag = MutateMinorFloat(newC.ballAngDrag, mutationChance, 0, 2.5f);
			newC.ballMat.staticFriction = MutateMinorFloat(
				newC.ballMat.staticFriction,
				mutationChance,
				min: 0,
				max: 4
			);
			newC.ballMat.dynamicFriction = MutateMinorFloat(
				newC.ballMat.dynamicFriction,
				mutationChance,
				min: 0,
				max: 4
			);
			newC.ballMat.bounciness = MutateMinorFloat(
				newC.ballMat.bounciness,
				mutationChance,
				min: 0,
				max: 1
			);
			newC.bedMat.staticFriction = MutateMinorFloat(
				newC.bedMat.staticFriction,
				mutationChance,
				min: 0,
				max: 4
			);
			newC.bedMat.dynamicFriction = MutateMinorFloat(
				newC.bedMat.dynamicFriction,
				mutationChance,
				min: 0,
				max: 4
			);
			// With min and max both 0, a mutation always sets bed bounciness to 0.
			newC.bedMat.bounciness = MutateMinorFloat(
				newC.bedMat.bounciness,
				mutationChance,
				min: 0,
				max: 0
			);
			newC.cushionMat.staticFriction = MutateMinorFloat(
				newC.cushionMat.staticFriction,
				mutationChance,
				min: 0,
				max: 4
			);
			newC.cushionMat.dynamicFriction = MutateMinorFloat(
				newC.cushionMat.dynamicFriction,
				mutationChance,
				min: 0,
				max: 4
			);
			newC.cushionMat.bounciness = MutateMinorFloat(
				newC.cushionMat.bounciness,
				mutationChance,
				min: 0,
				max: 1
			);
			return newC;

		}

		/// <summary>
		/// Heavy mutation of a clone: each float is redrawn with a 0.35 chance, and each combine
		/// mode may be replaced.
		/// </summary>
		public static Chromosome Mutate(Chromosome c) {
			float mutationChance = 0.35f;
			Chromosome newC = Chromosome.Clone(c);
			newC.ballMass = MutateFloat(newC.ballMass, mutationChance, 0, 2.5f);
			newC.ballDrag = MutateFloat(newC.ballDrag, mutationChance, 0, 2.5f);
			newC.ballAngDrag = MutateFloat(newC.ballAngDrag, mutationChance, 0, 2.5f);
			newC.ballMat.staticFriction = MutateFloat(
				newC.ballMat.staticFriction,
				mutationChance,
				min: 0,
				max: 4
			);
			newC.ballMat.dynamicFriction = MutateFloat(
				newC.ballMat.dynamicFriction,
				mutationChance,
				min: 0,
				max: 4
			);
			newC.ballMat.bounciness = MutateFloat(
				newC.ballMat.bounciness,
				mutationChance,
				min: 0,
				max: 1
			);
			newC.ballMat.frictionCombine = MutatePhysicMaterialCombine(
				newC.ballMat.frictionCombine,
				mutationChance
			);
			newC.ballMat.bounceCombine = MutatePhysicMaterialCombine(
				newC.ballMat.bounceCombine,
				mutationChance
			);

			newC.bedMat.staticFriction = MutateFloat(
				newC.bedMat.staticFriction,
				mutationChance,
				min: 0,
				max: 4
			);
			newC.bedMat.dynamicFriction = MutateFloat(
				newC.bedMat.dynamicFriction,
				mutationChance,
				min: 0,
				max: 4
			);
			newC.bedMat.bounciness = MutateFloat(
				newC.bedMat.bounciness,
				mutationChance,
				min: 0,
				max: 0
			);
			newC.bedMat.frictionCombine = MutatePhysicMaterialCombine(
				newC.bedMat.frictionCombine,
				mutationChance
			);
			newC.bedMat.bounceCombine = MutatePhysicMaterialCombine(
				newC.bedMat.bounceCombine,
				mutationChance
			);

			newC.cushionMat.staticFriction = MutateFloat(
				newC.cushionMat.staticFriction,
				mutationChance,
				min: 0,
				max: 4
			);
			newC.cushionMat.dynamicFriction = MutateFloat(
				newC.cushionMat.dynamicFriction,
				mutationChance,
				min: 0,
				max: 4
			);
			newC.cushionMat.bounciness = MutateFloat(
				newC.cushionMat.bounciness,
				mutationChance,
				min: 0,
				max: 1
			);
			newC.cushionMat.frictionCombine = MutatePhysicMaterialCombine(
				newC.cushionMat.frictionCombine,
				mutationChance
			);
			newC.cushionMat.bounceCombine = MutatePhysicMaterialCombine(
				newC.cushionMat.bounceCombine,
				mutationChance
			);
			return newC;
		}

		/// <summary>
		/// Builds a child gene by gene, each gene from either parent; the child gets fresh
		/// materials, a new id and an unevaluated fitness.
		/// </summary>
		public static Chromosome Crossover(Chromosome c1, Chromosome c2) {
			Chromosome newC = new Chromosome();
			newC.ballMass = CrossoverProb(c1.ballMass, c2.ballMass, c1.fitness, c2.fitness);
			newC.ballDrag = CrossoverProb(c1.ballDrag, c2.ballDrag, c1.fitness, c2.fitness);
			newC.ballAngDrag = CrossoverProb(c1.ballAngDrag, c2.ballAngDrag, c1.fitness, c2.fitness);
			newC.ballMat = new PhysicMaterial();
			newC.ballMat.staticFriction = CrossoverProb(
				c1.ballMat.staticFriction,
				c2.ballMat.staticFriction,
				c1.fitness,
				c2.fitness
			);
			newC.ballMat.dynamicFriction = CrossoverProb(
				c1.ballMat.dynamicFriction,
				c2.ballMat.dynamicFriction,
				c1.fitness,
				c2.fitness
			);
			newC.ballMat.bounciness = CrossoverProb(
				c1.ballMat.bounciness,
				c2.ballMat.bounciness,
				c1.fitness,
				c2.fitness
			);
			newC.ballMat.frictionCombine = CrossoverProb(
				c1.ballMat.frictionCombine,
				c2.ballMat.frictionCombine,
				c1.fitness,
				c2.fitness
			);
			newC.ballMat.bounceCombine = CrossoverProb(
				c1.ballMat.bounceCombine,
				c2.ballMat.bounceCombine,
				c1.fitness,
				c2.fitness
			);

			newC.bedMat = new PhysicMaterial();
			newC.bedMat.staticFriction = CrossoverProb(
				c1.bedMat.staticFriction,
				c2.bedMat.staticFriction,
				c1.fitness,
				c2.fitness
			);
			newC.bedMat.dynamicFriction = CrossoverProb(
				c1.bedMat.dynamicFriction,
				c2.bedMat.dynamicFriction,
				c1.fitness,
				c2.fitness
			);
			newC.bedMat.bounciness = CrossoverProb(
				c1.bedMat.bounciness,
				c2.bedMat.bounciness,
				c1.fitness,
				c2.fitness
			);
			newC.bedMat.frictionCombine = CrossoverProb(
				c1.bedMat.frictionCombine,
				c2.bedMat.frictionCombine,
				c1.fitness,
				c2.fitness
			);
			newC.bedMat.bounceCombine = CrossoverProb(
				c1.bedMat.bounceCombine,
				c2.bedMat.bounceCombine,
				c1.fitness,
				c2.fitness
			);

			newC.cushionMat = new PhysicMaterial();
			newC.cushionMat.staticFriction = CrossoverProb(
				c1.cushionMat.staticFriction,
				c2.cushionMat.staticFriction,
				c1.fitness,
				c2.fitness
			);
			newC.cushionMat.dynamicFriction = CrossoverProb(
				c1.cushionMat.dynamicFriction,
				c2.cushionMat.dynamicFriction,
				c1.fitness,
				c2.fitness
			);
			newC.cushionMat.bounciness = CrossoverProb(
				c1.cushionMat.bounciness,
				c2.cushionMat.bounciness,
				c1.fitness,
				c2.fitness
			);
			newC.cushionMat.frictionCombine = CrossoverProb(
				c1.cushionMat.frictionCombine,
				c2.cushionMat.frictionCombine,
				c1.fitness,
				c2.fitness
			);
			newC.cushionMat.bounceCombine = CrossoverProb(
				c1.cushionMat.bounceCombine,
				c2.cushionMat.bounceCombine,
				c1.fitness,
				c2.fitness
			);
			return newC;
		}

		/// <summary>
		/// Copies the parameters into new PhysicMaterial objects so later mutation of the copy
		/// leaves the source's materials alone; fitness and fitnessRecords are not copied, so the
		/// clone is re-evaluated.
		/// </summary>
		public static Chromosome Clone(Chromosome c) {
			Chromosome newC = new Chromosome();
			newC.ballMass = c.ballMass;
			newC.ballDrag = c.ballDrag;
			newC.ballAngDrag = c.ballAngDrag;
			newC.ballMat = new PhysicMaterial();
			newC.ballMat.staticFriction = c.ballMat.staticFriction;
			newC.ballMat.dynamicFriction = c.ballMat.dynamicFriction;
			newC.ballMat.bounciness = c.ballMat.bounciness;
			newC.ballMat.frictionCombine = c.ballMat.frictionCombine;
			newC.ballMat.bounceCombine = c.ballMat.bounceCombine;

			newC.bedMat = new PhysicMaterial();
			newC.bedMat.staticFriction = c.bedMat.staticFriction;
			newC.bedMat.dynamicFriction = c.bedMat.dynamicFriction;
			newC.bedMat.bounciness = c.bedMat.bounciness;
			newC.bedMat.frictionCombine = c.bedMat.frictionCombine;
			newC.bedMat.bounceCombine = c.bedMat.bounceCombine;
			newC.cushionMat = new PhysicMaterial();
			newC.cushionMat.staticFriction = c.cushionMat.staticFriction;
			newC.cushionMat.dynamicFriction = c.cushionMat.dynamicFriction;
			newC.cushionMat.bounciness = c.cushionMat.bounciness;
			newC.cushionMat.frictionCombine = c.cushionMat.frictionCombine;
			newC.cushionMat.bounceCombine = c.cushionMat.bounceCombine;
			return newC;
		}

		/// <summary>
		/// Hand-set starting parameters; the initial population is this chromosome plus mutations
		/// of it.
		/// </summary>
		public static Chromosome Default() {
			Chromosome newC = new Chromosome();
			newC.ballMass = 1.701f;
			newC.ballDrag = 0.4f;
			newC.ballAngDrag = 0.8f;
			newC.ballMat = new PhysicMaterial();
			newC.ballMat.staticFriction = 0.05f;
			newC.ballMat.dynamicFriction = 0.07f;
			newC.ballMat.bounciness = 0.95f;
			newC.ballMat.frictionCombine = PhysicMaterialCombine.Multiply;
			newC.ballMat.bounceCombine = PhysicMaterialCombine.Average;

			newC.bedMat = new PhysicMaterial();
			newC.bedMat.staticFriction = 2.8f;
			newC.bedMat.dynamicFriction = 1.0f;
			newC.bedMat.bounciness = 0f;
			newC.bedMat.frictionCombine = PhysicMaterialCombine.Average;
			newC.bedMat.bounceCombine = PhysicMaterialCombine.Minimum;
			newC.cushionMat = new PhysicMaterial();
			newC.cushionMat.staticFriction = 2.25f;
			newC.cushionMat.dynamicFriction = 1.0f;
			newC.cushionMat.bounciness = 0.85f;
			newC.cushionMat.frictionCombine = PhysicMaterialCombine.Average;
			newC.cushionMat.bounceCombine = PhysicMaterialCombine.Average;
			return newC;
		}

		/// <summary>
		/// Orders by ascending fitness, so after sorting index 0 holds the lowest error.
		/// </summary>
		public class ChromosomeCompare : IComparer<Chromosome> {
			public int Compare(Chromosome c1, Chromosome c2) {
				if (c1.fitness == c2.fitness) {
					return 0;
				}
				else if (c1.fitness > c2.fitness) {
					return 1;
				}
				return -1;
			}
		}
		public override string ToString() {
			return $@"fitness : {fitness} (#{id})
            ball mass : {ballMass}
            ball drag : {ballDrag}
            ball angdrag : {ballAngDrag}
            -
            ball dfriction : {ballMat.dynamicFriction}
            ball sfriction : {ballMat.staticFriction}
            ball bounciness : {ballMat.bounciness}
            ball fcombine : {ballMat.frictionCombine}
            ball bcombine : {ballMat.bounceCombine}
            -
            bed dfriction : {bedMat.dynamicFriction}
            bed sfriction : {bedMat.staticFriction}
            bed bounciness : {bedMat.bounciness}
            bed fcombine : {bedMat.frictionCombine}
            bed bcombine : {bedMat.bounceCombine}
            -
            cushion dfriction : {cushionMat.dynamicFriction}
            cushion sfriction : {cushionMat.staticFriction}
            cushion bounciness: {cushionMat.bounciness}
            cushion fcombine : {cushionMat.frictionCombine}
            cushion bcombine : {cushionMat.bounceCombine}
            ";
		}
	}

	readonly string tuningFileName = "tuning.json";
	TuningData tuningData;
	/// <summary>
	/// Index of the shot record being replayed, reset to 0 after the last one.
	/// </summary>
	int currentTuningRecord;
	/// <summary>
	/// Index of the chromosome under evaluation; it advances once that chromosome has run every
	/// record.
	/// </summary>
	int currentChromosome;

	List<Chromosome> population;
	Collider bedCollider;
	Collider cushionCollider;
	/// <summary>
	/// Cleared when no chromosome is left to evaluate, which turns Ready and RunAiming into no-ops.
	/// </summary>
	bool tuning;
	Chromosome bestChromosome;
	/// <summary>
	/// Lowest fitness seen across all generations, used to log each new best chromosome.
	/// </summary>
	float bestFitness = Mathf.Infinity;

	/// <summary>
	/// Puts a chromosome's materials on the bed and cushion colliders and its ball parameters on
	/// every ball before a shot.
	/// </summary>
	void ApplyChromosome(Chromosome chromosome) {
		bedCollider.material = chromosome.bedMat;
		cushionCollider.material = chromosome.cushionMat;
		foreach(var ball in balls) {
			ball.SetPhysicProperties(
				chromosome.ballMat,
				chromosome.ballMass,
				chromosome.ballDrag,
				chromosome.ballAngDrag
			);
		}
	}

	/// <summary>
	/// Reads tuning.json into tuningData; Start writes a sample file first when it is missing.
	/// </summary>
	void LoadTuningRecords() {
		currentTuningRecord = 0;
		tuningData = JsonConvert.DeserializeObject<TuningData>(
			File.ReadAllText(tuningFileName)
		);
		foreach(var record in tuningData.records) {
			SetupTuningPositions(record);
		}
	}

	/// <summary>
	/// Parks every ball in a row at z = 60 spaced by its diameter (ball 3 goes to x = 6 × radius),
	/// then moves the balls named in the record to their positions. Unlisted balls stay parked.
	/// Positions are written while the balls are kinematic, and each ball is stopped again after
	/// being switched back.
	/// </summary>
	void SetupTuningPositions(TuningRecord record) {
		for (int b = 0; b < balls.Length; b++) {
			balls[b].SetKinematic(true);
			balls[b].transform.position = new Vector3(
				balls[b].radius * b * 2f,
				0f,
				60f
			);
			balls[b].Stop();
		}
		foreach (var ballId in record.balls.Keys) {
			balls[(int)ballId].transform.position = record.balls[ballId];
		}
		for (int b = 0; b < balls.Length; b++) {
			balls[b].SetKinematic(false);
			balls[b].Stop();
		}
	}
	/// <summary>
	/// Fires the recorded shot through shotMethod; nothing happens if no shot method is set.
	/// </summary>
	void ApplyTuningAction(TuningRecord record) {
		shotMethod?.Invoke(record.impulse, record.spin, false, default);
	}

	public List<ObjectState>[] snapshots;
	/// <summary>
	/// Sums the path error of every ball listed in expected, using the tracker's per-ball snapshots
	/// indexed by ball number; a record with no expected balls scores 0.
	/// </summary>
	float EvaluateTuningSimulation(TuningRecord record) {
		snapshots = tracker.snapshots;
		var error = 0f;
		foreach(var ballId in record.expected.Keys) {
			var path = snapshots[(int)ballId];
			var expectedPath = record.expected[ballId];
			var finalPosition = record.final.ContainsKey(ballId) ? (Vector3?)record.final[ballId] : null;
			error += EvaluateExpectedPath(path, expectedPath, finalPosition);
		}
		snapshots = null;
		return error;
	}

	/// <summary>
	/// Matches expected points to the recorded path in order. Each point adds its distance to the
	/// nearest path segment at or after the previous match, and an optional final position adds its
	/// distance from the last recorded state.
	/// </summary>
	float EvaluateExpectedPath(List<ObjectState> path, Vector3[] expected, Vector3? final) {
		var error = 0f;
		var node = new LinkedList<ObjectState>(path).First;
		foreach(var point in expected) {
			var (nearest, dist) = FindNearestPoint(node, point);
			error += dist;
			// Steps back one node so the next search starts at the segment just matched. Two
			// expected points can then fall on one segment, but neither can match an earlier part
			// of the path.
			node = nearest.Previous ?? nearest;
		}
		if(final.HasValue) {
			error += Vector3.Distance(path[path.Count - 1].GetPosition(), final.Value);
		}
		return error;
	}
	(LinkedListNode<ObjectState>, float) FindNearestPoint(LinkedListNode<ObjectState> start, Vector3 point) {
		// Returns the distance to the point that Utils.ClosestPointOnLineSegment gives for each
		// segment from start onward, with the segment's end node. A lone last node is compared
		// directly, and strict less-than keeps the earliest of equal distances.
		if(start.Next == null) {
			return (start, Vector3.Distance(start.Value.GetPosition(), point));
		}
		LinkedListNode<ObjectState> nearest = null;
		var nearestDist = Mathf.Infinity;
		for(var node = start.Next; node != null; node = node.Next) {
			var dist = Vector3.Distance(
				Utils.ClosestPointOnLineSegment(
					node.Previous.Value.GetPosition(),
					node.Value.GetPosition(),
					point
				),
				point
			);
			if(dist < nearestDist) {
				nearestDist = dist;
				nearest = node;
			}
		}
		return (nearest, nearestDist);
	}
	/// <summary>
	/// Aiming and animation callbacks do nothing while tuning.
	/// </summary>
	public override void StopAiming() { }
	public override void ShotBegin(Vector3 impulse, Vector3 spin) { }
	public override void ShotEnd() { }
	public override void AnimateBegin() { }
	public override void AnimateEnd() { }
	/// <summary>
	/// Always reports itself available, so the tuner is never skipped.
	/// </summary>
	public override bool IsAvailable() {
		return true;
	}
	/// <summary>
	/// Writes a one-record tuning.json from the current unpocketed ball positions, with zero
	/// impulse and spin and example expected paths, then saves it indented.
	/// </summary>
	void SaveSampleTuningRecords() {
		var sample = new TuningData {
			records = new TuningRecord[] {
				new TuningRecord {
					balls = new Dictionary<Ball, Vector3> {},
					expected = new Dictionary<Ball, Vector3[]> { },
					final = new Dictionary<Ball, Vector3> { },
				},
			}
		};
		for(int b = 0; b < balls.Length; b++) {
			if(!balls[b].IsPocketed()) {
				sample.records[0].balls.Add((Ball)b, balls[b].rigidBody.position);
			}
		}
		// An array of two default vectors, so the cue ball is expected to pass the origin twice.
		sample.records[0].expected.Add(
			Ball.Cue,
			new Vector3[2]
			);
		sample.records[0].expected.Add(
			Ball.S1,
			new Vector3[] {
				new Vector3(1,1,1),
				new Vector3(2,2,2)
			}
			);
		File.WriteAllText(
			tuningFileName,
			JsonConvert.SerializeObject(
				sample,
				Formatting.Indented
			)
		);
	}
	/// <summary>
	/// Never ends the game, so shots keep cycling while tuning runs.
	/// </summary>
	public override bool EndGame() {
		return false;
	}
	/// <summary>
	/// Starts with 14 chromosomes: the default and 13 heavy mutations of it.
	/// </summary>
	void InitialPopulation() {
		population = new List<Chromosome>();
		population.Add(Chromosome.Default());
		for (int i = 0; i < 13; i++) {
			var newc = Chromosome.Mutate(population[0]);
			population.Add(newc);
		}
	}

	/// <summary>
	/// Keeps the best chromosome and, from the better half of the sorted list, those with fitness
	/// under twice the best. With 14 chromosomes and best 10, indices 1 to 6 are checked against
	/// 20. If the best fitness is 0, only the best survives.
	/// </summary>
	void SelectPopulation() {
		if (population.Count == 0) {
			print("No chromosome to select");
			return;
		}
		population.Sort(new Chromosome.ChromosomeCompare());
		var selected = new List<Chromosome>();
		selected.Add(population[0]);
		if (population.Count > 1000)
		{
			population = population.GetRange(0, 1000);
		}
		for (var i = 1; i < population.Count * 0.5; i++) {
			if (population[i].fitness < (population[0].fitness * 2)) {
				selected.Add(population[i]);
			}
		}
		population = selected;
	}
	/// <summary>
	/// Appends children to the selected parents: 10 minor mutants of the best, then (count − i) / 2
	/// minor mutants of each of the top count / 10 parents, then 2 × count mutated crossovers of
	/// random pairs. With 25 parents that gives 25 + 10 + 24 + 50 = 109.
	/// </summary>
	void GeneratePopulation() {
		List<Chromosome> newPopulation = new List<Chromosome>();
		var count = population.Count;
		if (count == 0) {
			print("NO POPULATION TO REPRODUCE");
			return;
		}
		for (var a = 0; a < 10; a++) {
			newPopulation.Add(Chromosome.MinorMutate(population[0]));
		}
		for (var i = 0; i < count / 10; i++) {
			for (var j = 0; j < (count - i) / 2; j++) {
				newPopulation.Add(Chromosome.MinorMutate(population[i]));
			}
		}
		// rA and rB may be equal, so a parent can be crossed with itself.
		for (int i = 0; i < population.Count * 2; i++) {
			int rA = Random.Range(0, population.Count);
			int rB = Random.Range(0, population.Count);
			var nc = Chromosome.Crossover(population[rA], population[rB]);
			newPopulation.Add(Chromosome.Mutate(nc));
		}
		population.AddRange(newPopulation);
	}
	/// <summary>
	/// The selected parents stay at the front, so population[0] is the best chromosome when it is
	/// logged.
	/// </summary>
	void NextGeneration() {
		SelectPopulation();
		GeneratePopulation();
		print("A generation is evaluated, current population: " + population.Count);
		System.IO.File.AppendAllText("fitness.txt", "A generation is evaluated, current population: " + population.Count + "\n\n");
		print(">>>>>> " + population[0]);
		System.IO.File.AppendAllText("fitness.txt", population[0] + "\n\n");
	}
	/// <summary>
	/// Fixed seed makes each run draw the same random sequence; the sample must be written before
	/// the records are loaded.
	/// </summary>
	void Start() {
		Random.InitState(78451);
		bedCollider = GameObject.Find(Tags.BED).GetComponent<MeshCollider>();
		cushionCollider = GameObject.Find(Tags.CUSHION).GetComponent<MeshCollider>();
		if (!File.Exists(tuningFileName)) SaveSampleTuningRecords();
		LoadTuningRecords();
		InitialPopulation();
		System.IO.File.AppendAllText("fitness.txt", "----------------------\n\n");
		currentTuningRecord = 0;
		currentChromosome = 0;
		tuning = true;
	}
	/// <summary>
	/// Prepares the next shot: lays out the current record, then applies the current chromosome or
	/// stops tuning once every chromosome is done.
	/// </summary>
	public override void Ready() {
		if(!tuning) {
			return;
		}
		if(
			currentTuningRecord < 0
			|| currentTuningRecord >= tuningData.records.Length
		) {
			print($"Ready: {currentTuningRecord}");
			return;
		}
		SetupTuningPositions(tuningData.records[currentTuningRecord]);
		if(currentChromosome >= population.Count) {
			tuning = false;
			return;
		}
		ApplyChromosome(population[currentChromosome]);
	}
	/// <summary>
	/// Fires the current record's shot unless tuning has stopped or the record index is out of
	/// range.
	/// </summary>
	public override void RunAiming() {
		if (!tuning) {
			return;
		}
		if (
			currentTuningRecord < 0
			|| currentTuningRecord >= tuningData.records.Length
		) {
			print($"RunAiming: {currentTuningRecord}");
			return;
		}
		ApplyTuningAction(tuningData.records[currentTuningRecord]);
	}
	/// <summary>
	/// Scores the finished shot, then moves to the next record, and after the last record to the
	/// next chromosome.
	/// </summary>
	public override void Complete() {
		var error = EvaluateTuningSimulation(tuningData.records[currentTuningRecord]);
		tracker.snapshots = null;
		population[currentChromosome].fitnessRecords.Add(error);
		currentTuningRecord += 1;
		if(currentTuningRecord >= tuningData.records.Length) {
			currentTuningRecord = 0;
			// A chromosome that already has a fitness keeps it, and only its index is printed.
			// Otherwise fitness is the plain sum of its record errors, so errors of 1.5, 2 and 0.5
			// give 4.
			if (float.IsPositiveInfinity(population[currentChromosome].fitness))
			{
				float fitnessSum = 0;
				int nFitness = 0;
				foreach (var record in population[currentChromosome].fitnessRecords) {
					nFitness++;
					fitnessSum += record;
				}
				population[currentChromosome].fitness = fitnessSum;
				if (population[currentChromosome].fitness < bestFitness)
				{
					bestFitness = population[currentChromosome].fitness;
					bestChromosome = population[currentChromosome];
					print(">>>>" + bestChromosome);
					System.IO.File.AppendAllText("fitness.txt", bestChromosome + "\n\n");
				}
			}
			else {
				print("@@@@ " + currentChromosome);
			}
			print("! " + population[currentChromosome]);
			currentChromosome += 1;
			if(currentChromosome >= population.Count) {
				NextGeneration();
				currentChromosome = 0;
				// Skips the carried-over parents, which already have records and sit at the front,
				// so evaluation resumes at the first new child.
				for(int i = currentChromosome; i < population.Count; i++) {
					if(population[i].fitnessRecords.Count <= 0) {
						break;
					}
					currentChromosome += 1;
				}
			}
		}
	}
}

/*
 * Benchmarks Dictionary<int,int> against two IntMap<int> types. It times hit, miss, insert,
 * iterate, zero-key lookup and replace over three key shapes and four sizes, then runs a separate
 * churn test. For each shape and size, Main builds one map per arm from the same keys and checks
 * that they agree through VerifyMaps. It then warms up, calibrates repeat counts and takes rotated
 * rounds of samples through Run. Run dispatches via RunUnchecked to a timed method that adds its
 * result to the shared _sink, and checks that change against an expected checksum. Per-sample
 * lines go to standard error, and one JSON summary per arm goes to standard output through Report.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

internal static class Program
{
    /// <summary>
    /// Recorded samples per arm and op; with 21 samples, Report's median index 21 / 2 = 10 is the
    /// true middle.
    /// </summary>
    private const int Rounds = 21;
    /// <summary>
    /// Starting lookup count per sample: repeats = 4096 / size, so size 64 gives 64 passes and size
    /// 16384 is clamped to 1.
    /// </summary>
    private const int TargetOps = 4096;
    /// <summary>
    /// Remove-then-insert steps timed per churn sample; each churn method divides its elapsed time
    /// by this count.
    /// </summary>
    private const int ChurnOps = 1000000;
    /// <summary>
    /// Running total that every timed method adds its sum or count to. Run checks its change after
    /// each call, and Main prints it at the end.
    /// </summary>
    private static long _sink;
    /// <summary>
    /// All-zero lookup keys for the zero op, reallocated in Main for each size. In dense shapes key
    /// 0 is stored with value 1, so each lookup adds exactly 1.
    /// </summary>
    private static int[] ZeroKeys;

    /// <summary>
    /// Stores the key at index i with value i + 1, so for distinct keys the values sum to n(n + 1)
    /// / 2, the checksum that VerifyMaps and Run expect.
    /// </summary>
    private static Dictionary<int, int> BuildDictionary(int[] keys)
    {
        Dictionary<int, int> map = new Dictionary<int, int>();
        for (int i = 0; i < keys.Length; i++)
        {
            map[keys[i]] = i + 1;
        }
        return map;
    }

    /// <summary>
    /// Times repeats passes of TryGetValue over keys; Run also calls it with miss keys and
    /// ZeroKeys. Misses add nothing to the sum.
    /// </summary>
    private static double HitDictionary(Dictionary<int, int> map, int[] keys, int repeats)
    {
        long sum = 0;
        Stopwatch stopwatch = Stopwatch.StartNew();
        for (int repeat = 0; repeat < repeats; repeat++)
        {
            for (int i = 0; i < keys.Length; i++)
            {
                int value;
                if (map.TryGetValue(keys[i], out value)) sum += value;
            }
        }
        stopwatch.Stop();
        _sink += sum;
        // Milliseconds × 1e6 gives nanoseconds per lookup, e.g. 2 ms over 512 × 8 lookups is about
        // 488 ns; the long cast keeps the product from overflowing int once calibration has
        // doubled repeats.
        return stopwatch.Elapsed.TotalMilliseconds * 1000000.0 / ((long)repeats * keys.Length);
    }

    /// <summary>
    /// Builds a fresh Dictionary on each repeat, so the time includes allocation and growth from
    /// empty; each repeat adds map.Count, which is keys.Length for distinct keys.
    /// </summary>
    private static double InsertDictionary(int[] keys, int repeats)
    {
        long sum = 0;
        Stopwatch stopwatch = Stopwatch.StartNew();
        for (int repeat = 0; repeat < repeats; repeat++)
        {
            Dictionary<int, int> map = new Dictionary<int, int>();
            for (int i = 0; i < keys.Length; i++) map[keys[i]] = i;
            sum += map.Count;
        }
        stopwatch.Stop();
        _sink += sum;
        return stopwatch.Elapsed.TotalMilliseconds * 1000000.0 / ((long)repeats * keys.Length);
    }

    /// <summary>
    /// Enumerates every entry on each repeat and reports nanoseconds per visited entry, dividing by
    /// map.Count rather than a key array.
    /// </summary>
    private static double IterateDictionary(Dictionary<int, int> map, int repeats)
    {
        long sum = 0;
        Stopwatch stopwatch = Stopwatch.StartNew();
        for (int repeat = 0; repeat < repeats; repeat++)
        {
            foreach (KeyValuePair<int, int> item in map) sum += item.Value;
        }
        stopwatch.Stop();
        _sink += sum;
        return stopwatch.Elapsed.TotalMilliseconds * 1000000.0 / ((long)repeats * map.Count);
    }

    /// <summary>
    /// Keeps eight live keys by removing the oldest key i and adding i + 8 at each step, so the
    /// keys climb from 0..7 to 1000000..1000007 while the count stays 8.
    /// </summary>
    private static double ChurnDictionary(out int capacity)
    {
        Dictionary<int, int> map = new Dictionary<int, int>();
        for (int i = 0; i < 8; i++) map[i] = i;
        Stopwatch stopwatch = Stopwatch.StartNew();
        for (int i = 0; i < ChurnOps; i++)
        {
            map.Remove(i);
            map[i + 8] = i;
        }
        stopwatch.Stop();
        _sink += map.Count;
        // No capacity is read from Dictionary here, so -1 is reported for it.
        capacity = -1;
        return stopwatch.Elapsed.TotalMilliseconds * 1000000.0 / ChurnOps;
    }

    /// <summary>
    /// Same layout as BuildDictionary (value i + 1) through TrySet, whose return value is not
    /// checked here.
    /// </summary>
    private static OldIntMap.IntMap<int> BuildIntMapMain(int[] keys)
    {
        OldIntMap.IntMap<int> map = new OldIntMap.IntMap<int>();
        for (int i = 0; i < keys.Length; i++) map.TrySet(keys[i], i + 1);
        return map;
    }

    /// <summary>
    /// Same passes and nanoseconds-per-lookup formula as HitDictionary, using TryGet on this
    /// IntMap.
    /// </summary>
    private static double HitIntMapMain(OldIntMap.IntMap<int> map, int[] keys, int repeats)
    {
        long sum = 0;
        Stopwatch stopwatch = Stopwatch.StartNew();
        for (int repeat = 0; repeat < repeats; repeat++)
        {
            for (int i = 0; i < keys.Length; i++)
            {
                int value;
                if (map.TryGet(keys[i], out value)) sum += value;
            }
        }
        stopwatch.Stop();
        _sink += sum;
        return stopwatch.Elapsed.TotalMilliseconds * 1000000.0 / ((long)repeats * keys.Length);
    }

    /// <summary>
    /// Creates a new IntMap on each repeat, as InsertDictionary does; the expected addition per
    /// repeat is keys.Length.
    /// </summary>
    private static double InsertIntMapMain(int[] keys, int repeats)
    {
        long sum = 0;
        Stopwatch stopwatch = Stopwatch.StartNew();
        for (int repeat = 0; repeat < repeats; repeat++)
        {
            OldIntMap.IntMap<int> map = new OldIntMap.IntMap<int>();
            for (int i = 0; i < keys.Length; i++) map.TrySet(keys[i], i);
            sum += map.Count;
        }
        stopwatch.Stop();
        _sink += sum;
        return stopwatch.Elapsed.TotalMilliseconds * 1000000.0 / ((long)repeats * keys.Length);
    }

    /// <summary>
    /// Enumerates the IntMap as KeyValuePair&lt;int,int&gt; items and divides the time by
    /// map.Count.
    /// </summary>
    private static double IterateIntMapMain(OldIntMap.IntMap<int> map, int repeats)
    {
        long sum = 0;
        Stopwatch stopwatch = Stopwatch.StartNew();
        for (int repeat = 0; repeat < repeats; repeat++)
        {
            foreach (KeyValuePair<int, int> item in map) sum += item.Value;
        }
        stopwatch.Stop();
        _sink += sum;
        return stopwatch.Elapsed.TotalMilliseconds * 1000000.0 / ((long)repeats * map.Count);
    }

    /// <summary>
    /// Same churn pattern as ChurnDictionary. Capacity is read only after all the steps, so it
    /// shows the storage left once the keys have moved a million values past their start.
    /// </summary>
    private static double ChurnIntMapMain(out int capacity)
    {
        OldIntMap.IntMap<int> map = new OldIntMap.IntMap<int>();
        for (int i = 0; i < 8; i++) map.TrySet(i, i);
        Stopwatch stopwatch = Stopwatch.StartNew();
        for (int i = 0; i < ChurnOps; i++)
        {
            int removed;
            map.Remove(i, out removed);
            map.TrySet(i + 8, i);
        }
        stopwatch.Stop();
        _sink += map.Count;
        capacity = map.Capacity;
        return stopwatch.Elapsed.TotalMilliseconds * 1000000.0 / ChurnOps;
    }

    /// <summary>
    /// Fills this IntMap with the same keys and i + 1 values as the other arms, so VerifyMaps can
    /// compare all three.
    /// </summary>
    private static WallstopStudios.UnityHelpers.Core.DataStructure.IntMap<int> BuildIntMapCurrent(int[] keys)
    {
        WallstopStudios.UnityHelpers.Core.DataStructure.IntMap<int> map = new WallstopStudios.UnityHelpers.Core.DataStructure.IntMap<int>();
        for (int i = 0; i < keys.Length; i++) map.TrySet(keys[i], i + 1);
        return map;
    }

    /// <summary>
    /// Same timing and per-lookup formula as HitDictionary, using TryGet on this IntMap.
    /// </summary>
    private static double HitIntMapCurrent(WallstopStudios.UnityHelpers.Core.DataStructure.IntMap<int> map, int[] keys, int repeats)
    {
        long sum = 0;
        Stopwatch stopwatch = Stopwatch.StartNew();
        for (int repeat = 0; repeat < repeats; repeat++)
        {
            for (int i = 0; i < keys.Length; i++)
            {
                int value;
                if (map.TryGet(keys[i], out value)) sum += value;
            }
        }
        stopwatch.Stop();
        _sink += sum;
        return stopwatch.Elapsed.TotalMilliseconds * 1000000.0 / ((long)repeats * keys.Length);
    }

    /// <summary>
    /// A new map on each repeat; each repeat adds map.Count to the sum.
    /// </summary>
    private static double InsertIntMapCurrent(int[] keys, int repeats)
    {
        long sum = 0;
        Stopwatch stopwatch = Stopwatch.StartNew();
        for (int repeat = 0; repeat < repeats; repeat++)
        {
            WallstopStudios.UnityHelpers.Core.DataStructure.IntMap<int> map = new WallstopStudios.UnityHelpers.Core.DataStructure.IntMap<int>();
            for (int i = 0; i < keys.Length; i++) map.TrySet(keys[i], i);
            sum += map.Count;
        }
        stopwatch.Stop();
        _sink += sum;
        return stopwatch.Elapsed.TotalMilliseconds * 1000000.0 / ((long)repeats * keys.Length);
    }

    /// <summary>
    /// Per-entry iteration cost, divided by map.Count as in the other iterate methods.
    /// </summary>
    private static double IterateIntMapCurrent(WallstopStudios.UnityHelpers.Core.DataStructure.IntMap<int> map, int repeats)
    {
        long sum = 0;
        Stopwatch stopwatch = Stopwatch.StartNew();
        for (int repeat = 0; repeat < repeats; repeat++)
        {
            foreach (KeyValuePair<int, int> item in map) sum += item.Value;
        }
        stopwatch.Stop();
        _sink += sum;
        return stopwatch.Elapsed.TotalMilliseconds * 1000000.0 / ((long)repeats * map.Count);
    }

    /// <summary>
    /// Same eight-key churn as the other arms; the final Capacity goes to the churn report.
    /// </summary>
    private static double ChurnIntMapCurrent(out int capacity)
    {
        WallstopStudios.UnityHelpers.Core.DataStructure.IntMap<int> map = new WallstopStudios.UnityHelpers.Core.DataStructure.IntMap<int>();
        for (int i = 0; i < 8; i++) map.TrySet(i, i);
        Stopwatch stopwatch = Stopwatch.StartNew();
        for (int i = 0; i < ChurnOps; i++)
        {
            int removed;
            map.Remove(i, out removed);
            map.TrySet(i + 8, i);
        }
        stopwatch.Stop();
        _sink += map.Count;
        capacity = map.Capacity;
        return stopwatch.Elapsed.TotalMilliseconds * 1000000.0 / ChurnOps;
    }


    /// <summary>
    /// Rewrites every existing key with the value it already holds, so the map is unchanged for
    /// later ops and the sum grows by n(n + 1) / 2 per repeat.
    /// </summary>
    private static double ReplaceDictionary(Dictionary<int, int> map, int[] keys, int repeats)
    {
        long sum = 0;
        Stopwatch stopwatch = Stopwatch.StartNew();
        for (int repeat = 0; repeat < repeats; repeat++)
        {
            for (int i = 0; i < keys.Length; i++)
            {
                map[keys[i]] = i + 1;
                sum += i + 1;
            }
        }
        stopwatch.Stop();
        _sink += sum;
        return stopwatch.Elapsed.TotalMilliseconds * 1000000.0 / ((long)repeats * keys.Length);
    }

    /// <summary>
    /// TrySet must return true when it overwrites an existing key; a false return aborts the whole
    /// run instead of timing writes that were refused.
    /// </summary>
    private static double ReplaceIntMapMain(OldIntMap.IntMap<int> map, int[] keys, int repeats)
    {
        long sum = 0;
        Stopwatch stopwatch = Stopwatch.StartNew();
        for (int repeat = 0; repeat < repeats; repeat++)
        {
            for (int i = 0; i < keys.Length; i++)
            {
                if (!map.TrySet(keys[i], i + 1)) throw new Exception("replacement refused");
                sum += i + 1;
            }
        }
        stopwatch.Stop();
        _sink += sum;
        return stopwatch.Elapsed.TotalMilliseconds * 1000000.0 / ((long)repeats * keys.Length);
    }

    /// <summary>
    /// Same overwrite loop and refusal check as ReplaceIntMapMain, run on this IntMap.
    /// </summary>
    private static double ReplaceIntMapCurrent(WallstopStudios.UnityHelpers.Core.DataStructure.IntMap<int> map, int[] keys, int repeats)
    {
        long sum = 0;
        Stopwatch stopwatch = Stopwatch.StartNew();
        for (int repeat = 0; repeat < repeats; repeat++)
        {
            for (int i = 0; i < keys.Length; i++)
            {
                if (!map.TrySet(keys[i], i + 1)) throw new Exception("replacement refused");
                sum += i + 1;
            }
        }
        stopwatch.Stop();
        _sink += sum;
        return stopwatch.Elapsed.TotalMilliseconds * 1000000.0 / ((long)repeats * keys.Length);
    }

    /// <summary>
    /// Returns size distinct keys for a shape. Dense keys are 0..size-1, with misses at
    /// size..2size-1. Shift1024 keys are i × 1024, with misses offset by 512 so they fall between
    /// present keys. Sparse keys are random, and any other shape throws.
    /// </summary>
    private static int[] Keys(string shape, int size, bool miss)
    {
        if (shape == "dense") return Enumerable.Range(miss ? size : 0, size).ToArray();
        // At size 16384 the largest miss key is 16383 × 1024 + 512 = 16777728, far inside int
        // range.
        if (shape == "shift1024") return Enumerable.Range(0, size).Select(i => i * 1024 + (miss ? 512 : 0)).ToArray();
        if (shape != "sparse") throw new ArgumentException(shape);

        // A fixed seed makes both calls for one size draw the same present keys; the miss call
        // regenerates them into seen first, so no missing value can equal a present key.
        Random random = new Random(12345);
        HashSet<int> seen = new HashSet<int>();
        List<int> present = new List<int>();
        while (present.Count < size)
        {
            int value = random.Next();
            // Repeated draws are skipped, which keeps the keys distinct as the checksums require.
            if (seen.Add(value)) present.Add(value);
        }
        if (!miss) return present.ToArray();

        List<int> missing = new List<int>();
        while (missing.Count < size)
        {
            int value = random.Next();
            if (seen.Add(value)) missing.Add(value);
        }
        return missing.ToArray();
    }

    private static void Main(string[] args)
    {
        // An optional label taken from args[0], echoed in every sample and report line.
        string version = args.Length == 0 ? "unknown" : args[0];
        // Sleeps 20 ms under a stopwatch and throws if the timer is not high resolution or
        // measured under 10 ms, stopping before any sampling.
        Stopwatch control = Stopwatch.StartNew();
        System.Threading.Thread.Sleep(20);
        control.Stop();
        if (!Stopwatch.IsHighResolution || control.Elapsed.TotalMilliseconds < 10)
            throw new Exception("Timer control failed");
        // Writes the runtime version, pointer width in bits, timer frequency and control time to
        // standard error.
        Console.Error.WriteLine("environment|" + Environment.Version + "|" + (IntPtr.Size * 8) + "|" + Stopwatch.Frequency + "|" + control.Elapsed.TotalMilliseconds.ToString("R", CultureInfo.InvariantCulture));
        string[] arms = { "Dictionary", "IntMapMain", "IntMapCurrent" };
        string[] shapes = { "dense", "sparse", "shift1024" };
        int[] sizes = { 8, 64, 1024, 16384 };
        string[] ops = { "hit", "miss", "insert", "iterate", "zero", "replace" };
        foreach (string shape in shapes)
        foreach (int size in sizes)
        {
            // Every arm is built from the same keys; misses come from the same shape and size but
            // never match a present key.
            int[] keys = Keys(shape, size, false);
            int[] misses = Keys(shape, size, true);
            Dictionary<int, int> mapDictionary = BuildDictionary(keys);
            OldIntMap.IntMap<int> mapIntMapMain = BuildIntMapMain(keys);
            WallstopStudios.UnityHelpers.Core.DataStructure.IntMap<int> mapIntMapCurrent = BuildIntMapCurrent(keys);
            // Insert uses 1024 instead of 4096 as its base, so size 8 rebuilds 128 maps per sample
            // against 512 lookup passes.
            int repeats = Math.Max(1, TargetOps / size);
            int insertRepeats = Math.Max(1, 1024 / size);
            ZeroKeys = new int[size];
            // Timing only starts once all three maps hold the same contents.
            VerifyMaps(mapDictionary, mapIntMapMain, mapIntMapCurrent, keys, misses);
            foreach (string op in ops)
            {
                // Dense is the shape whose keys always include 0, which the zero op's checksum of
                // one per lookup depends on.
                if (op == "zero" && shape != "dense") continue;
                // Reset for each op, because the calibration below doubles both counts.
                repeats = Math.Max(1, TargetOps / size);
                insertRepeats = Math.Max(1, 1024 / size);
                // 64 untimed passes of each arm come before calibration.
                for (int warmup = 0; warmup < 64; warmup++)
                    foreach (string arm in arms)
                        Run(arm, op, keys, misses, repeats, insertRepeats, mapDictionary, mapIntMapMain, mapIntMapCurrent);
                // Calibration: a round is ready only when every arm's sample covers at least 20
                // ms. Otherwise both counts double and the loop tries again.
                for (int attempt = 0; ; attempt++)
                {
                    bool ready = true;
                    foreach (string arm in arms)
                    {
                        double sample = Run(arm, op, keys, misses, repeats, insertRepeats, mapDictionary, mapIntMapMain, mapIntMapCurrent);
                        // sample is nanoseconds per op, so sample × total is the elapsed
                        // nanoseconds; below 20,000,000 (20 ms) the counts are too small.
                        long total = (long)(op == "insert" ? insertRepeats : repeats) * size;
                        if (sample * total < 20000000.0) ready = false;
                    }
                    if (ready) break;
                    // checked makes an overflow throw instead of wrapping; after attempt 23, which
                    // is 24 tries, calibration throws.
                    repeats = checked(repeats * 2);
                    insertRepeats = checked(insertRepeats * 2);
                    if (attempt == 23) throw new Exception("Calibration failed");
                }
                Dictionary<string, List<double>> all = arms.ToDictionary(a => a, a => new List<double>());
                // Round -1 is an unrecorded pass. The starting arm rotates with round, e.g. round
                // 1 runs IntMapMain, IntMapCurrent, Dictionary, so no single arm always runs
                // first.
                for (int round = -1; round < Rounds; round++)
                {
                    for (int offset = 0; offset < arms.Length; offset++)
                    {
                        string arm = arms[(offset + Math.Max(round, 0)) % arms.Length];
                        double sample = Run(arm, op, keys, misses, repeats, insertRepeats, mapDictionary, mapIntMapMain, mapIntMapCurrent);
                        if (round >= 0)
                        {
                            all[arm].Add(sample);
                            Console.Error.WriteLine("sample|" + version + "|" + shape + "|" + size + "|" + op + "|" + arm + "|" + round + "|" + repeats + "|" + insertRepeats + "|" + sample.ToString("R", CultureInfo.InvariantCulture));
                        }
                    }
                }
                // Non-churn reports pass -1 as capacity.
                foreach (string arm in arms) Report(version, shape, size, op, arm, all[arm], -1);
            }
        }
        // Churn runs once, independent of shape and size, with the same rotated rounds. capacities
        // keeps each arm's value from its last recorded round.
        Dictionary<string, List<double>> churn = arms.ToDictionary(a => a, a => new List<double>());
        Dictionary<string, int> capacities = new Dictionary<string, int>();
        for (int round = -1; round < Rounds; round++)
        {
            for (int offset = 0; offset < arms.Length; offset++)
            {
                string arm = arms[(offset + Math.Max(round, 0)) % arms.Length];
                int capacity;
                double sample = arm == "Dictionary" ? ChurnDictionary(out capacity) : arm == "IntMapMain" ? ChurnIntMapMain(out capacity) : ChurnIntMapCurrent(out capacity);
                if (round >= 0)
                {
                    churn[arm].Add(sample);
                    capacities[arm] = capacity;
                }
            }
        }
        foreach (string arm in arms)
            Report(version, "churn8", 8, "churn", arm, churn[arm], capacities[arm]);
        // Prints the accumulated total, so every timed result ends up in the output.
        Console.Error.WriteLine(_sink);
    }

    /// <summary>
    /// Checks both IntMaps against the Dictionary before timing. It requires equal counts, the
    /// oracle's value for every key, no miss key found in any map, and enumeration that yields only
    /// oracle pairs with values summing to n(n + 1) / 2. Any difference throws.
    /// </summary>
    private static void VerifyMaps(Dictionary<int, int> oracle, OldIntMap.IntMap<int> baseline, WallstopStudios.UnityHelpers.Core.DataStructure.IntMap<int> candidate, int[] keys, int[] misses)
    {
        if (oracle.Count != baseline.Count || oracle.Count != candidate.Count) throw new Exception("Count mismatch");
        foreach (int key in keys)
        {
            int value = oracle[key];
            int baselineValue;
            int candidateValue;
            if (!baseline.TryGet(key, out baselineValue) || baselineValue != value || !candidate.TryGet(key, out candidateValue) || candidateValue != value) throw new Exception("Value mismatch");
        }
        foreach (int key in misses)
        {
            int value;
            if (oracle.ContainsKey(key) || baseline.TryGet(key, out value) || candidate.TryGet(key, out value)) throw new Exception("Miss key became present");
        }
        long sum = 0;
        foreach (KeyValuePair<int, int> item in baseline)
        {
            int value;
            if (!oracle.TryGetValue(item.Key, out value) || value != item.Value) throw new Exception("Baseline view mismatch");
            sum += item.Value;
        }
        // Values run 1..n, so n = 8 gives 36.
        long expected = (long)keys.Length * (keys.Length + 1) / 2;
        if (sum != expected) throw new Exception("Baseline checksum mismatch");
        sum = 0;
        foreach (KeyValuePair<int, int> item in candidate)
        {
            int value;
            if (!oracle.TryGetValue(item.Key, out value) || value != item.Value) throw new Exception("Candidate view mismatch");
            sum += item.Value;
        }
        if (sum != expected) throw new Exception("Candidate checksum mismatch");
    }

    /// <summary>
    /// Wraps RunUnchecked and checks what the timed call added to _sink. The expected amount is 0
    /// for miss, keys.Length per repeat for insert and zero, and n(n + 1) / 2 per repeat for hit,
    /// iterate and replace. A mismatch throws and names the arm and op.
    /// </summary>
    private static double Run(string arm, string op, int[] keys, int[] missKeys, int repeats, int insertRepeats, Dictionary<int, int> mapDictionary, OldIntMap.IntMap<int> mapIntMapMain, WallstopStudios.UnityHelpers.Core.DataStructure.IntMap<int> mapIntMapCurrent)
    {
        long sinkBefore = _sink;
        double sample = RunUnchecked(arm, op, keys, missKeys, repeats, insertRepeats, mapDictionary, mapIntMapMain, mapIntMapCurrent);
        long expectedSum = (long)keys.Length * (keys.Length + 1) / 2;
        long expectedDelta = op == "miss" ? 0 : op == "insert" ? (long)keys.Length * insertRepeats : op == "zero" ? (long)keys.Length * repeats : expectedSum * repeats;
        if (_sink - sinkBefore != expectedDelta) throw new Exception("Timed checksum mismatch: " + arm + " " + op);
        return sample;
    }
    /// <summary>
    /// Dispatches on "arm:op". Zero and miss reuse the hit methods with ZeroKeys or missKeys, and
    /// insert takes insertRepeats while the others take repeats. An unknown pair throws.
    /// </summary>
    private static double RunUnchecked(string arm, string op, int[] keys, int[] missKeys, int repeats, int insertRepeats, Dictionary<int, int> mapDictionary, OldIntMap.IntMap<int> mapIntMapMain, WallstopStudios.UnityHelpers.Core.DataStructure.IntMap<int> mapIntMapCurrent)
    {
        switch (arm + ":" + op)
        {
            case "Dictionary:replace": return ReplaceDictionary(mapDictionary, keys, repeats);
            case "Dictionary:zero": return HitDictionary(mapDictionary, ZeroKeys, repeats);
            case "Dictionary:hit": return HitDictionary(mapDictionary, keys, repeats);
            case "Dictionary:miss": return HitDictionary(mapDictionary, missKeys, repeats);
            case "Dictionary:insert": return InsertDictionary(keys, insertRepeats);
            case "Dictionary:iterate": return IterateDictionary(mapDictionary, repeats);
            case "IntMapMain:replace": return ReplaceIntMapMain(mapIntMapMain, keys, repeats);
            case "IntMapMain:zero": return HitIntMapMain(mapIntMapMain, ZeroKeys, repeats);
            case "IntMapMain:hit": return HitIntMapMain(mapIntMapMain, keys, repeats);
            case "IntMapMain:miss": return HitIntMapMain(mapIntMapMain, missKeys, repeats);
            case "IntMapMain:insert": return InsertIntMapMain(keys, insertRepeats);
            case "IntMapMain:iterate": return IterateIntMapMain(mapIntMapMain, repeats);
            case "IntMapCurrent:replace": return ReplaceIntMapCurrent(mapIntMapCurrent, keys, repeats);
            case "IntMapCurrent:zero": return HitIntMapCurrent(mapIntMapCurrent, ZeroKeys, repeats);
            case "IntMapCurrent:hit": return HitIntMapCurrent(mapIntMapCurrent, keys, repeats);
            case "IntMapCurrent:miss": return HitIntMapCurrent(mapIntMapCurrent, missKeys, repeats);
            case "IntMapCurrent:insert": return InsertIntMapCurrent(keys, insertRepeats);
            case "IntMapCurrent:iterate": return IterateIntMapCurrent(mapIntMapCurrent, repeats);
            default: throw new ArgumentException(arm + op);
        }
    }

    /// <summary>
    /// Sorts the samples in place and takes the smallest as min and the element at Count / 2 as
    /// median. An empty list would throw on samples[0].
    /// </summary>
    private static void Report(string runtime, string shape, int size, string op, string arm, List<double> samples, int capacity)
    {
        samples.Sort();
        double min = samples[0];
        double median = samples[samples.Count / 2];
        // Doubled braces become literal braces in string.Format; invariant culture keeps the
        // decimal point in min and median, which are written to three places.
        Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{{\"runtime\":\"{0}\",\"shape\":\"{1}\",\"size\":{2},\"op\":\"{3}\",\"arm\":\"{4}\",\"min\":{5:F3},\"median\":{6:F3},\"capacity\":{7}}}", runtime, shape, size, op, arm, min, median, capacity));
    }
}

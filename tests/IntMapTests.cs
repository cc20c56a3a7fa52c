using System.Collections.Generic;
using Xunit;

/// <summary>
/// The map rules the benchmark relies on, run against the baseline and the current map alike. The
/// two classes share member names but no type, so the cases call them through dynamic.
/// </summary>
public class IntMapTests
{
    public static TheoryData<string> Maps = new TheoryData<string> { "baseline", "current" };

    private static dynamic Create(string map)
    {
        if (map == "baseline") return new OldIntMap.IntMap<int>();
        return new WallstopStudios.UnityHelpers.Core.DataStructure.IntMap<int>();
    }

    /// <summary>
    /// foreach needs the static type to find the struct enumerator, so each map is walked on its
    /// own branch.
    /// </summary>
    private static List<KeyValuePair<int, int>> Entries(object map)
    {
        List<KeyValuePair<int, int>> entries = new List<KeyValuePair<int, int>>();
        OldIntMap.IntMap<int> baseline = map as OldIntMap.IntMap<int>;
        if (baseline != null)
        {
            foreach (KeyValuePair<int, int> item in baseline) entries.Add(item);
        }
        else
        {
            foreach (KeyValuePair<int, int> item in (WallstopStudios.UnityHelpers.Core.DataStructure.IntMap<int>)map) entries.Add(item);
        }
        return entries;
    }

    [Theory]
    [MemberData(nameof(Maps))]
    public void SetGetAndMiss(string name)
    {
        dynamic map = Create(name);
        int value;
        Assert.True((bool)map.TrySet(0, 10));
        Assert.True((bool)map.TrySet(-7, 20));
        // Overwriting returns true and leaves Count alone, as Program's replace op requires.
        Assert.True((bool)map.TrySet(0, 11));
        Assert.Equal(2, (int)map.Count);
        Assert.True((bool)map.TryGet(0, out value));
        Assert.Equal(11, value);
        Assert.True((bool)map.TryGet(-7, out value));
        Assert.Equal(20, value);
        // 16 shares key 0's home slot in the baseline map; absent keys give default values.
        Assert.False((bool)map.TryGet(16, out value));
        Assert.Equal(0, value);
        Assert.False((bool)map.Remove(16, out value));
        Assert.Equal(0, value);
    }

    [Theory]
    [MemberData(nameof(Maps))]
    public void RemoveKeepsTheRestOfItsProbeRunReachable(string name)
    {
        // Twelve keys fill three quarters of 16 slots without growth, so probe runs must form;
        // removing each key in turn removes from every position of them.
        for (int removed = 0; removed < 12; removed++)
        {
            dynamic map = Create(name);
            for (int i = 0; i < 12; i++) map.TrySet(i * 16, i + 1);
            Assert.Equal(16, (int)map.Capacity);
            int value;
            Assert.True((bool)map.Remove(removed * 16, out value));
            Assert.Equal(removed + 1, value);
            Assert.Equal(11, (int)map.Count);
            for (int i = 0; i < 12; i++)
            {
                Assert.Equal(i != removed, (bool)map.TryGet(i * 16, out value));
                if (i != removed) Assert.Equal(i + 1, value);
            }
        }
    }

    [Theory]
    [MemberData(nameof(Maps))]
    public void GrowthKeepsEveryKey(string name)
    {
        dynamic map = Create(name);
        for (int i = 0; i < 16384; i++) map.TrySet(i * 1024, i);
        Assert.Equal(16384, (int)map.Count);
        for (int i = 0; i < 16384; i++)
        {
            int value;
            Assert.True((bool)map.TryGet(i * 1024, out value));
            Assert.Equal(i, value);
        }
    }

    [Theory]
    [MemberData(nameof(Maps))]
    public void EnumerationSeesEachLiveEntryOnce(string name)
    {
        dynamic map = Create(name);
        for (int i = 0; i < 100; i++) map.TrySet(i, i * 3);
        for (int i = 0; i < 100; i += 2)
        {
            int value;
            map.Remove(i, out value);
        }
        HashSet<int> seen = new HashSet<int>();
        foreach (KeyValuePair<int, int> item in Entries(map))
        {
            Assert.True(item.Key % 2 == 1 && seen.Add(item.Key));
            Assert.Equal(item.Key * 3, item.Value);
        }
        Assert.Equal(50, seen.Count);
    }

    [Theory]
    [MemberData(nameof(Maps))]
    public void ChurnKeepsCapacity(string name)
    {
        // The same steady state as Program's churn run, 8 live keys, over fewer steps.
        dynamic map = Create(name);
        for (int i = 0; i < 8; i++) map.TrySet(i, i);
        for (int i = 0; i < 100000; i++)
        {
            int removed;
            Assert.True((bool)map.Remove(i, out removed));
            map.TrySet(i + 8, i);
        }
        Assert.Equal(8, (int)map.Count);
        Assert.Equal(16, (int)map.Capacity);
        int value;
        Assert.True((bool)map.TryGet(100007, out value));
        Assert.Equal(99999, value);
    }
}

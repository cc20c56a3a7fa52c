/*
 * Runs the benchmark's entry point with the console captured, then checks that standard error
 * starts with an environment line and that standard output holds exactly one JSON report for each
 * expected combination of shape, size, operation and arm.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Xunit;

public class ProgramTests
{
    /// <summary>
    /// Runs the whole benchmark once through its entry point; it takes minutes, since every sample
    /// is calibrated to at least 20 ms.
    /// </summary>
    [Fact]
    public void MainReportsEveryShapeSizeOpAndMapOnce()
    {
        StringWriter output = new StringWriter();
        StringWriter error = new StringWriter();
        TextWriter oldOutput = Console.Out;
        TextWriter oldError = Console.Error;
        Console.SetOut(output);
        Console.SetError(error);
        try
        {
            // The entry point is found through the assembly that holds IntMap<int>, and the
            // argument "label" should come back as each report's runtime field.
            typeof(OldIntMap.IntMap<int>).Assembly.EntryPoint.Invoke(null, new object[] { new string[] { "label" } });
        }
        finally
        {
            // Restoring in finally keeps later tests writing to the real console even if Main
            // throws.
            Console.SetOut(oldOutput);
            Console.SetError(oldError);
        }

        Assert.StartsWith("environment|", error.ToString());
        string[] arms = { "Dictionary", "IntMapMain", "IntMapCurrent" };
        HashSet<string> expected = new HashSet<string>();
        foreach (string shape in new string[] { "dense", "sparse", "shift1024" })
        foreach (int size in new int[] { 8, 64, 1024, 16384 })
        foreach (string op in new string[] { "hit", "miss", "insert", "iterate", "zero", "replace" })
        foreach (string arm in arms)
        {
            // The zero operation is expected only for dense, so this gives 5×3×4×3 = 180 plus 4×3
            // = 12, that is 192 entries; the churn lines bring the total to 195.
            if (op != "zero" || shape == "dense") expected.Add(shape + "|" + size + "|" + op + "|" + arm);
        }
        foreach (string arm in arms) expected.Add("churn8|8|churn|" + arm);

        string[] lines = output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(expected.Count, lines.Length);
        foreach (string line in lines)
        {
            JsonElement report = JsonDocument.Parse(line).RootElement;
            string op = report.GetProperty("op").GetString();
            string arm = report.GetProperty("arm").GetString();
            int capacity = report.GetProperty("capacity").GetInt32();
            // Removing from the set makes a repeated line fail as well as an unexpected one.
            Assert.True(expected.Remove(report.GetProperty("shape").GetString() + "|" + report.GetProperty("size").GetInt32() + "|" + op + "|" + arm), line);
            Assert.Equal("label", report.GetProperty("runtime").GetString());
            Assert.True(report.GetProperty("min").GetDouble() <= report.GetProperty("median").GetDouble(), line);
            // Only the two IntMap arms under churn report a positive capacity, and every other
            // report must give -1.
            if (op != "churn" || arm == "Dictionary") Assert.Equal(-1, capacity);
            else Assert.True(capacity > 0, line);
        }
    }
}

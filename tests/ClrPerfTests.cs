using System;
using System.Data.SqlTypes;
using System.IO;
using Microsoft.Data.Sqlite;
using Xunit;

// One class: the console and CLRPERF_DB are shared by the whole process.
public class ClrPerfTests
{
    private static readonly string[] Names = { "Alpha", "Beta" };
    private static readonly int[] HoldingCosts = { 1, 3 };
    private static readonly int[][] Quantities = { new int[] { 30, 20, 10, 40 }, new int[] { 10, 30, 20, 5 } };
    private const string Header = "Product\tPeriod\tQuantity\n";

    // Fills a fresh database with the first products of the lists, runs the procedure with K = 50
    // and returns what the pipe printed.
    private static string Run(int products, int numWeeks)
    {
        string db = Path.GetTempFileName();
        using (SqliteConnection conn = new SqliteConnection("Data Source=" + db))
        {
            conn.Open();
            SqliteCommand cmd = conn.CreateCommand();
            cmd.CommandText = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../sql/schema.sql"));
            cmd.ExecuteNonQuery();
            for (int p = 0; p < products; p++)
            {
                Insert(conn, "t_Products", p + 10, Names[p], HoldingCosts[p]);
                for (int w = 0; w < Quantities[p].Length; w++)
                    Insert(conn, "t_SalesForecast", p + 10, new DateTime(2027, 1, 4).AddDays(7 * w), Quantities[p][w]);
            }
        }
        Environment.SetEnvironmentVariable("CLRPERF_DB", db);
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        Assert.Equal(0, ClrPerf.ProdSched_MemLow_DataHigh_SO(new SqlDateTime(2027, 1, 4), numWeeks, 50));
        return output.ToString();
    }

    private static void Insert(SqliteConnection conn, string table, params object[] values)
    {
        SqliteCommand cmd = conn.CreateCommand();
        cmd.CommandText = "INSERT INTO " + table + " VALUES ($0, $1, $2)";
        for (int i = 0; i < values.Length; i++)
            cmd.Parameters.AddWithValue("$" + i, values[i]);
        cmd.ExecuteNonQuery();
    }

    // Alpha (h = 1): weeks 1-3 in week 1 cost 50 + 20 + 2 * 10, week 4 alone 50; 140 in all.
    // Beta (h = 3): weeks 1 and 2 alone cost 50 each, weeks 3-4 cost 50 + 3 * 5; 165 in all.
    [Fact]
    public void SendsTheCheapestPlanOfEachProduct()
    {
        Assert.Equal(Header + "Alpha\t2027-01-04\t60\nAlpha\t2027-01-25\t40\n\n"
            + Header + "Beta\t2027-01-04\t10\nBeta\t2027-01-11\t30\nBeta\t2027-01-18\t25\n\n", Run(2, 4));
    }

    // Two weeks leave weeks 3 and 4 out; six add two weeks with no demand, which start no batch.
    [Theory]
    [InlineData(2, "Alpha\t2027-01-04\t50\n")]
    [InlineData(6, "Alpha\t2027-01-04\t60\nAlpha\t2027-01-25\t40\n")]
    public void PlansNumWeeksWhateverTheForecastHolds(int numWeeks, string rows)
    {
        Assert.Equal(Header + rows + "\n", Run(1, numWeeks));
    }

    // An empty forecast table sends no result set.
    [Fact]
    public void SendsNothingWhenTheForecastIsEmpty()
    {
        Assert.Equal("", Run(0, 4));
    }
}

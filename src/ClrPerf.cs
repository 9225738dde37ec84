using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

public class ClrPerf
{
    public const int MAXPRODUCTS = 101;
    public const int MAXWEEKS = 210;
    public const int MAXNAME = 256;
    // This is the procedure for memory low & data intensive solution
    [SqlProcedure(Name = "clr_ProdSched_MemLow_DataHigh_SO")]
    public static int ProdSched_MemLow_DataHigh_SO(SqlDateTime startDate, int numWeeks, int K)
    {
        SqlDateTime[] weekDates = new SqlDateTime[MAXWEEKS] ;
        int[] quantities;

        // Fill this table
        int[][] Cij;

        // This table is temporary, to keep the distances in each step
        int[] Fk;
        // Fk[k] holds the minimum C(k,n) for k<=n
        // Fk[n+1] holds C(n+1,n+1) = 0 and the rest to 0 and altered later

        int[] Rk = new int[MAXWEEKS];
        // Rk[k] holds the position of the destination node from node k in the shortest path from k to n+1.
        // So, next_node = Rk[k]

        int k, n = 0;

        int curProduct = 0;
        int i;

        int[] targetProduct_holdingCosts = new int[MAXPRODUCTS] ;
        SqlChars[] targetProduct_names = new SqlChars[MAXPRODUCTS] ;
        bool more = true;

        int j, p, q;

        SqlCommand cmd;
        SqlDataReader reader;
        SqlPipe pipe = SqlContext.Pipe;
        SqlDataRecord record;
        // Need this array of metadata for creating the record
        SqlMetaData[] md = new SqlMetaData[3];

        Cij = new int[MAXWEEKS][];
        for (int x = 0; x < MAXWEEKS; x++)
            Cij[x] = new int[MAXWEEKS];

        Fk = new int[MAXWEEKS];

        //					Retrieving Cij from t_SalesForecast and t_Products DB tables


        // Disposing the connection at the end of the method, also on an error, closes its readers.
        using SqlConnection conn = new SqlConnection("context connection = true");
        conn.Open();
        cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT * from t_Products ORDER BY PID";
        reader = cmd.ExecuteReader();
        // First, retrieve the product names and respective parameters
        while (reader.Read() && curProduct < MAXPRODUCTS)
        { 
            targetProduct_names[curProduct] = reader.GetSqlChars(1);
            targetProduct_holdingCosts[curProduct] = reader.GetInt32(2);    // HoldingCost
            curProduct ++;
        }
        reader.Close();

        curProduct = 0;
        cmd = conn.CreateCommand();
        cmd.CommandText = "select * from t_SalesForecast ORDER BY PID, WeekDate";
        reader = cmd.ExecuteReader();
        // Primes the first forecast row. The loop below reads a row before it checks for the next
        // one; an empty table sends no result set.
        more = reader.Read();

        md[0] = new SqlMetaData("Product", SqlDbType.NVarChar, MAXNAME);
        md[1] = new SqlMetaData("Period", SqlDbType.DateTime);
        md[2] = new SqlMetaData("Quantity", SqlDbType.Int);

        record = new SqlDataRecord(md);
        while (more)
        {
            // Rows come sorted by PID, so one group of equal PIDs holds one product's weeks.
            p = q = reader.GetInt32(0);
            j = 1;
            // A fresh array leaves weeks with no forecast row at zero.
            quantities = new int[MAXWEEKS];

            while (q == p)
            {
                weekDates[j] = reader.GetSqlDateTime(1);
                quantities[j] = reader.GetInt32(2);
                more = reader.Read();
                j ++;    // points each position in quantities
                if(!more)
                    break;
                q = reader.GetInt32(0);    // to get the PID of the additional row
            }
            i = 1;
            // Weeks are indexed from 1 and node numWeeks+1 marks the end, so numWeeks+2 must not
            // exceed MAXWEEKS.
            for(j = i; j < i + numWeeks ; j ++)
                for(p = j + 1; p <= i + numWeeks + 1; p ++)
                    Cij[j][p] = GetCij(quantities, j, p, K, targetProduct_holdingCosts[curProduct]);
            // Runs downward because each Fk[k] depends on the Fk of later nodes.
            for (k = i + numWeeks + 1; k >= i; k--)
                Rk[k] = GetFk_SO(k, i + numWeeks, Cij, Fk) ;

            record.SetSqlChars(0, targetProduct_names[curProduct]);
            pipe.SendResultsStart(record);
            // Each step follows Rk from a batch's start week and sums its demand up to the next
            // start.
            for(j = i; j < i + numWeeks;)
            {
                p = j;
                q = Rk[j];
                n = 0;
                while(j < q)
                    n += quantities[j++];
                record.SetValue(1, weekDates[p]);
                record.SetValue(2, n);
                pipe.SendResultsRow(record);
            }
            pipe.SendResultsEnd();  //so important
            // Names are matched to forecast groups by position, since both queries sort by PID.
            curProduct ++;    // points each position of targetProduct_holdingCosts
        }
        reader.Close();
        return 0;
    }

    //Compute and return Cij, given quantities Qp and parameters K and h
    static int GetCij(int[] quantities, int i, int j, int K, int h) //quantities array, i < j less 1, cost, per week cost 
    {
        // A batch made in week i covering weeks i..j-1 costs the setup K plus h per unit for each
        // week a unit is held. For example, i=1, j=3 gives K + 1*h*quantities[2].
        if (j == i + 1)
            return K;
        // Week j-1's demand is held for j-1-i weeks; the recursion adds the earlier weeks until it
        // reaches the single-week case.
        return ((j - 1 - i) * h * quantities[j - 1] + GetCij(quantities, i, j - 1, K, h )) ;
    }

    //given n, Cij and Fk, compute Fk and Rk
    static int GetFk_SO(int k, int n, int[][] Cij, int[] Fk)
    {
        int next = k + 1, dest = next;
        if (k == n + 1)
        {
            Fk[k] = 0;
            return next;
        }

        // Fk[next] must already hold its minimum for every next > k, so the caller walks k
        // downward from n+1.
        Fk[k] = Cij[k][next] + Fk[next];
        for (; k <= n; k++)
        {
            for(next = k + 1; next <= n + 1; next++)
            {
                if (Cij[k][next] + Fk[next] < Fk[k])
                {
                    dest = next;
                    Fk[k] = Cij[k][next] + Fk[next];
                }
            }
        }
        // dest is the next node on the cheapest path, so week k's batch covers weeks k..dest-1.
        return dest ;
    }
}

/*
 * Queries dbo.tiles three times on one command over a connection using Type System Version=SQL
 * Server 2000. The first pass prints the raw id and length values and every schema field of the
 * length column. The later passes rebuild each length as an LDim from its bytes, first through a
 * MemoryStream over a byte array, then through the SqlBytes stream. Each reader is closed before
 * the next ExecuteReader because the connection holds one open reader at a time.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SqlClient;

using Dimensions;

namespace UseLDimOnClient
{
    partial class Program
    {
        private static void ListingX()
        {
            using (SqlConnection connection = new SqlConnection("server=.;integrated security=true;database=pubs;"
                    + " Type System Version=SQL Server 2000"))
            using (SqlCommand command = new SqlCommand("select id, length from dbo.tiles", connection))
            {
                connection.Open();
                SqlDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    // Here length arrives as a byte array, so it prints as the array's type name
                    // rather than as a dimension.
                    Console.WriteLine("{0} {1}", reader["id"], reader["length"]);
                }
                DataTable results = reader.GetSchemaTable();

                for (int i = 0; i < results.Columns.Count; i++)
                {
                    Console.WriteLine("{0} {1}", results.Columns[i].ColumnName, results.Rows[1][i]);
                }
                reader.Close();

                reader = command.ExecuteReader();
                while (reader.Read())
                {
                    // Under this type-system version the column comes as its bytes, which
                    // LDim.Read restores; a cast to LDim would fail.
                    LDim l = default(LDim);
                    // A NULL length would arrive as DBNull, and the byte[] cast would then throw
                    // InvalidCastException.
                    l.Read(new System.IO.BinaryReader(new System.IO.MemoryStream((byte[])reader["length"])));
                    Console.WriteLine("{0} {1}", reader["id"], l);
                }
                reader.Close();

                reader = command.ExecuteReader();
                LDim l1 = default(LDim);
                SqlBytes sqlLDim = new SqlBytes();
                while (reader.Read())
                {
                    // GetSqlBytes(1) returns the length column as SqlBytes, whose Stream feeds
                    // LDim.Read without the byte[] cast used in the previous pass.
                    sqlLDim = reader.GetSqlBytes(1);
                    l1.Read(new System.IO.BinaryReader(sqlLDim.Stream));
                    Console.WriteLine(l1);
                }
            }
        }
    }
}

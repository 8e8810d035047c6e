/*
 * For each row of dbo.Tiles, casts the length column to LDim, assigns 1000 to its Inches, then
 * fetches and casts the same column again into l1. Neither value is used after the loop body, and
 * the finally block releases the reader, command and connection.
 */
using System.Data.SqlTypes;
using System.Data.SqlClient;

using Dimensions;

namespace UseLDimOnClient
{
    partial class Program
    {

        #region Listing 4

        private static void Listing4()
        {
            string connectString = GetConnectStringFromConfigFile();
            SqlConnection connection = new SqlConnection(connectString);
            SqlCommand command = new SqlCommand();
            command.Connection = connection;

            connection.Open();
            command.CommandText = "SELECT id, length FROM dbo.Tiles";

            SqlDataReader reader = command.ExecuteReader();
            try
            {
                while (reader.Read())
                {
                    // Ordinal 1 means length because the select list puts id first, so reordering
                    // the query changes which column this reads.
                    LDim l = (LDim)reader[1];
                    l.Inches = 1000;
                    LDim l1 = (LDim)reader[1];
                }
            }
            finally
            {
                reader.Close();
                command.Dispose();
                connection.Dispose();
            }

        }
                #endregion

    }
}

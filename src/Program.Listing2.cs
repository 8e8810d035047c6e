/*
 * Reads id and length from dbo.Tiles over a connection built from the shared connection string,
 * and prints each row's length value using the object's default string formatting. The finally
 * block closes the reader and disposes the command and the connection.
 */
using System;
using System.Data.SqlTypes;
using System.Data.SqlClient;

using Dimensions;

namespace UseLDimOnClient
{
    partial class Program
    {
                #region Listing 2

        private static void Listing2()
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
                    // The name lookup falls back to a case-insensitive match, so "Length" finds
                    // the lowercase length column.
                    Console.WriteLine( "column 1 is {0}", reader["Length"] );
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

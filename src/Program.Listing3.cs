/*
 * Runs the same query as Listing2, but casts each length value to LDim instead of printing it, so
 * each row's value must come back as an LDim. The cast result is dropped on every iteration.
 */
using System.Data.SqlTypes;
using System.Data.SqlClient;

using Dimensions;

namespace UseLDimOnClient
{
    partial class Program
    {

        #region Listing 3

        private static void Listing3()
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
                    // Any value that is not an LDim makes this cast throw InvalidCastException,
                    // and the finally block still releases the reader, command and connection.
                    LDim l = (LDim)reader["length"];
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

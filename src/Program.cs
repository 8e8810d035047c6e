/*
 * Main runs Listing1 through Listing7and8 in sequence, and ListingX is not called. Listing1
 * inserts a row with id 1 whose length is given as the text '10 ft, 8 in', then updates that row
 * by calling SetIn on its Length value. It disposes the command and the connection in finally.
 */
using System.Data.SqlTypes;
using System.Data.SqlClient;

using Dimensions;

namespace UseLDimOnClient
{
    partial class Program
    {
        static void Main(string[] args)
        {
            // Listing1 runs first so the inserted row is present when the later listings read
            // dbo.Tiles.
            Listing1();
            Listing2();
            Listing3();
            Listing4();
            Listing5();
            Listing7and8();
        }

        private static void Listing1()
        {
            string connectString = GetConnectStringFromConfigFile();
            SqlConnection connection = new SqlConnection(connectString);
            SqlCommand command = new SqlCommand();
            command.Connection = connection;

            connection.Open();

            try
            {
                command.CommandText = "INSERT INTO dbo.Tiles VALUES(1, '10 ft, 8 in')";
                int numRowsAffected = command.ExecuteNonQuery();

                command.CommandText = "UPDATE dbo.Tiles \r\n" +
               "           SET Length.SetIn()\r\n" +
               "           WHERE id = 1";
                numRowsAffected = command.ExecuteNonQuery();
            }
            finally
            {
                command.Dispose();
                connection.Dispose();
            }
        }
    }
}

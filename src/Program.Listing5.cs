/*
 * Opens a connection whose string adds Type System Version=SQL Server 2000, runs a select on
 * dbo.tiles and prints six schema fields for its length column. These fields show how the provider
 * describes that column under the older type system.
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

        #region Listing 5

        private static void Listing5()
        {
            using (SqlConnection connection = new SqlConnection("server=.;integrated security=true;database=pubs;"
                    + " Type System Version=SQL Server 2000"))
            using (SqlCommand command = new SqlCommand("select id, length from dbo.tiles", connection))
            {
                connection.Open();
                SqlDataReader reader = command.ExecuteReader();
                DataTable results = reader.GetSchemaTable();

                // GetSchemaTable has one row per result column, so Rows[1] is length, the second
                // selected column; a query with fewer columns would make this index throw.
                Console.WriteLine(results.Rows[1]["DataType"]);
                Console.WriteLine(results.Rows[1]["ProviderSpecificDataType"]);
                Console.WriteLine(results.Rows[1]["DataTypeName"]);
                Console.WriteLine(results.Rows[1]["UdtAssemblyQualifiedName"]);
                Console.WriteLine(results.Rows[1]["ProviderType"]);
                Console.WriteLine(results.Rows[1]["NonVersionedProviderType"]);
            } 
        }
                #endregion

    }
}

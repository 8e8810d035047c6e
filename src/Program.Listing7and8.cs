/*
 * Prepares a stored-procedure call to dbo.AddLDim with inputs @a and @b parsed from "2 ft" and "10
 * in", and a UDT parameter @c marked as the return value. The connection is never opened and the
 * command is never executed.
 */
using System.Data;
using System.Data.SqlTypes;
using System.Data.SqlClient;

using Dimensions;

namespace UseLDimOnClient
{
    partial class Program
    {

        #region Listings 7 and 8

        private static void Listing7and8()
        {
            string connectString = GetConnectStringFromConfigFile();
            SqlConnection connection = new SqlConnection(connectString);
            SqlCommand command = new SqlCommand("dbo.AddLDim", connection);
            command.CommandType = CommandType.StoredProcedure;

            LDim A = LDim.Parse("2 ft");
            LDim B = LDim.Parse("10 in");

            command.Parameters.Add("@a", SqlDbType.Udt);
            // Parameters are addressed by position, so index 0 is the @a just added; adding or
            // reordering parameters shifts these indexes.
            command.Parameters[0].UdtTypeName = "demo.dbo.LDim";
            command.Parameters[0].Value = A;

            command.Parameters.Add("@b", SqlDbType.Udt);
            command.Parameters[1].Value = B;
            command.Parameters[1].UdtTypeName = "demo.dbo.LDim ";

            command.Parameters.Add("@c", SqlDbType.Udt);
            command.Parameters[2].UdtTypeName = "demo.dbo.LDim";
            command.Parameters[2].Direction = ParameterDirection.ReturnValue;

        }
                #endregion
    }
}

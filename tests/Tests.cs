/*
 * Checks LDim's round trips through text and bytes and the errors Parse raises. Then starts the
 * in-memory server and runs the UseLDimOnClient program against it, comparing what it prints to
 * the console.
 */
using System;
using System.Data.SqlTypes;
using System.IO;
using System.Reflection;
using Dimensions;
using Xunit;

public class Tests
{
    [Fact]
    public void LDimParsesPrintsSetsInchesAndSerializes()
    {
        Assert.Equal("10 ft, 8 in", LDim.Parse("10 ft, 8 in").ToString());
        Assert.Equal("10 in", LDim.Parse("10 in").ToString());
        Assert.Equal("2.5 ft", LDim.Parse("2.5 ft").ToString());

        LDim l = LDim.Parse("10 ft, 8 in");
        l.SetIn();
        // SetIn keeps the 10 * 12 + 8 = 128 inches and changes only how they print.
        Assert.Equal("128 in", l.ToString());

        MemoryStream bytes = new MemoryStream();
        LDim.Parse("2 ft").Write(new BinaryWriter(bytes));
        // Starting from Null shows that Read overwrites the null flag as well as the inches and
        // tag.
        LDim read = LDim.Null;
        read.Read(new BinaryReader(new MemoryStream(bytes.ToArray())));
        Assert.Equal("2 ft", read.ToString());

        Assert.True(LDim.Parse(SqlString.Null).IsNull);
        Assert.Throws<FormatException>(() => LDim.Parse("10 m"));
        Assert.Throws<FormatException>(() => LDim.Parse("8 in, 10 ft"));
    }

    [Fact]
    public void MainRunsEveryListingAgainstTheStandIn()
    {
        SqlServer.Program.Start();
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        // The client program is found by its assembly-qualified name, and its Main and ListingX
        // are private statics, so they are called through reflection with output captured by the
        // StringWriter.
        Type program = Type.GetType("UseLDimOnClient.Program, UseLDimOnClient");
        program.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });
        Assert.Equal("column 1 is 128 in\nSystem.Byte[]\nSystem.Data.SqlTypes.SqlBinary\nvarbinary\n\n21\n29\n",
            output.ToString());

        // ListingX reads the column under the SQL Server 2000 type system, where it comes as bytes.
        output.GetStringBuilder().Clear();
        program.GetMethod("ListingX", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        Assert.EndsWith("1 128 in\n128 in\n", output.ToString());
    }
}

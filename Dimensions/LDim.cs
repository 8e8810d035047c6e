/*
 * Holds a length as a count of inches plus a tag for the form it was written in, so text read by
 * Parse prints back in the same form. Parse turns feet into inches by multiplying by twelve and
 * sets the tag, ToString divides back according to the tag, and SetIn changes only the tag. Write
 * and Read carry the null flag, the inches and the tag, in that order.
 */
using System;
using System.Globalization;
using System.IO;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

namespace Dimensions
{
    /// <summary>
    /// A length, kept in inches and shown in the units it was written in: feet, inches, or feet
    /// and inches.
    /// </summary>
    [Serializable]
    [SqlUserDefinedType(Format.UserDefined, MaxByteSize = 10)]
    public struct LDim : INullable, IBinarySerialize
    {
        private enum Units : byte { Feet, Inches, FeetAndInches }

        private double inches;
        private Units units;
        private bool isNull;

        public bool IsNull
        {
            get { return isNull; }
        }

        public static LDim Null
        {
            get
            {
                LDim l = new LDim();
                l.isNull = true;
                return l;
            }
        }

        public double Inches
        {
            get { return inches; }
            set { inches = value; }
        }

        /// <summary>
        /// Reads "2 ft", "10 in" or "10 ft, 8 in"; the numbers may have decimals.
        /// </summary>
        public static LDim Parse(SqlString s)
        {
            if (s.IsNull)
                return Null;
            LDim l = new LDim();
            string[] parts = s.Value.Split(',');
            // Two comma-separated parts must be feet and then inches, each checked by Number, so
            // "8 in, 10 ft" throws; three or more parts fall through to the final throw.
            if (parts.Length == 2)
            {
                l.inches = Number(parts[0], "ft") * 12 + Number(parts[1], "in");
                l.units = Units.FeetAndInches;
            }
            else if (parts.Length == 1 && parts[0].TrimEnd().EndsWith("ft"))
            {
                l.inches = Number(parts[0], "ft") * 12;
                l.units = Units.Feet;
            }
            else if (parts.Length == 1)
            {
                l.inches = Number(parts[0], "in");
                l.units = Units.Inches;
            }
            else
                throw new FormatException("Not a length: " + s.Value);
            return l;
        }

        /// <summary>
        /// Trims the part, checks that it ends in the unit, and parses the text before the unit in
        /// the invariant culture, so "10 ft" gives 10 and "2.5 in" gives 2.5. A wrong unit or an
        /// unreadable number throws FormatException.
        /// </summary>
        private static double Number(string part, string unit)
        {
            part = part.Trim();
            if (!part.EndsWith(unit))
                throw new FormatException("Expected a number of " + unit + ": " + part);
            return double.Parse(part.Substring(0, part.Length - unit.Length), NumberStyles.Float,
                CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            if (isNull)
                return "NULL";
            switch (units)
            {
                case Units.Feet:
                    // Feet may print with a fraction: 30 inches gives "2.5 ft".
                    return string.Format(CultureInfo.InvariantCulture, "{0} ft", inches / 12);
                case Units.Inches:
                    return string.Format(CultureInfo.InvariantCulture, "{0} in", inches);
                default:
                    // The feet are whole and the rest goes to inches: 128 inches gives 10 ft and
                    // 128 - 120 = 8 in.
                    double feet = Math.Floor(inches / 12);
                    return string.Format(CultureInfo.InvariantCulture, "{0} ft, {1} in", feet, inches - feet * 12);
            }
        }

        /// <summary>
        /// Changes the value so that it is shown in inches from then on.
        /// </summary>
        [SqlMethod(IsMutator = true)]
        public void SetIn()
        {
            // The inches stay as they are, so a value parsed from "10 ft, 8 in" then prints "128
            // in".
            units = Units.Inches;
        }

        public void Read(BinaryReader r)
        {
            isNull = r.ReadBoolean();
            inches = r.ReadDouble();
            units = (Units)r.ReadByte();
        }

        /// <summary>
        /// One byte of flag, eight of double and one of tag make ten bytes, the MaxByteSize
        /// declared on the struct. Read must take them back in this same order.
        /// </summary>
        public void Write(BinaryWriter w)
        {
            w.Write(isNull);
            w.Write(inches);
            w.Write((byte)units);
        }
    }
}

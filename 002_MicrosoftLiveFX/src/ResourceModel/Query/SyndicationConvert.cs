/*
 * Turns primitive values into text for request addresses. The XML form uses the culture-invariant
 * XmlConvert format for each type. The key form reuses the XML form, but writes byte arrays as
 * 0x-prefixed hex and wraps string, date, Guid and offset values in single quotes. Both Try
 * methods return false with a null result for any type outside the fixed list.
 */
namespace Microsoft.LiveFX.ResourceModel.Query
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Xml;

    static internal class SyndicationConvert
    {
        /// <summary>
        /// Indexed by a nibble value from 0 to 15 to pick its uppercase hex digit.
        /// </summary>
        private const string HexValues = "0123456789ABCDEF";
        private const string XmlHexEncodePrefix = @"0x";

        internal static string ConvertByteArrayToKeyString(byte[] byteArray)
        {
            // Capacity is exactly the output length: two prefix characters plus two digits per
            // byte. An empty array gives just the prefix.
            StringBuilder stringBuilder = new StringBuilder(XmlHexEncodePrefix.Length + (byteArray.Length * 2));

            stringBuilder.Append(XmlHexEncodePrefix);
            for (int i = 0; i < byteArray.Length; i++)
            {
                // The high nibble is written before the low one: byte 175 gives 175 >> 4 = 10,
                // which is 'A', and 175 & 0x0F = 15, which is 'F', so the array {175, 1} becomes
                // 0xAF01.
                stringBuilder.Append(HexValues[byteArray[i] >> 4]);
                stringBuilder.Append(HexValues[byteArray[i] & 0x0F]);
            }

            return stringBuilder.ToString();
        }

        internal static bool IsKeyTypeQuoted(Type type)
        {
            return type == typeof(string) ||
                type == typeof(DateTime) ||
                type == typeof(Guid) ||
                type == typeof(DateTimeOffset);
        }

        /// <summary>
        /// The value must not be null, since its runtime type is read at once. Byte arrays take the
        /// hex route here instead of the Base64 one used by the XML form.
        /// </summary>
        internal static bool TryKeyPrimitiveToString(object value, out string result)
        {
            if (value.GetType() == typeof(byte[]))
            {
                result = ConvertByteArrayToKeyString((byte[])value);
            }
            else if (!TryXmlPrimitiveToString(value, out result))
            {
                return false;
            }

            // Quoting follows the runtime type, and embedded quotes are doubled, so O'Brien
            // becomes 'O''Brien'. Numbers, booleans and hex byte arrays stay unquoted.
            if (IsKeyTypeQuoted(value.GetType()))
            {
                result = @"'" + result.Replace(@"'", @"''") + @"'";
            }

            return true;
        }

        internal static bool TryXmlPrimitiveToString(object value, out string result)
        {
            result = null;
            Type type = value.GetType();
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (typeof(string) == type)
            {
                result = (string)value;
            }
            else if (typeof(bool) == type)
            {
                result = XmlConvert.ToString((bool)value);
            }
            else if (typeof(byte) == type)
            {
                result = XmlConvert.ToString((byte)value);
            }
            else if (typeof(DateTime) == type)
            {
                // RoundtripKind keeps the DateTime kind in the text, so UTC values end in Z and
                // local values carry their offset.
                result = XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind);
            }
            else if (typeof(DateTimeOffset) == type)
            {
                // The offset is reduced to its UTC instant, so the original offset is not kept and
                // the text ends in Z.
                result = XmlConvert.ToString(((DateTimeOffset)value).UtcDateTime, XmlDateTimeSerializationMode.RoundtripKind);
            }
            else if (typeof(decimal) == type)
            {
                result = XmlConvert.ToString((decimal)value);
            }
            else if (typeof(double) == type)
            {
                result = XmlConvert.ToString((double)value);
            }
            else if (typeof(Guid) == type)
            {
                // The default Guid format is used: 32 hex digits in hyphenated groups.
                result = value.ToString();
            }
            else if (typeof(short) == type)
            {
                result = XmlConvert.ToString((short)value);
            }
            else if (typeof(int) == type)
            {
                result = XmlConvert.ToString((int)value);
            }
            else if (typeof(long) == type)
            {
                result = XmlConvert.ToString((long)value);
            }
            else if (typeof(sbyte) == type)
            {
                result = XmlConvert.ToString((sbyte)value);
            }
            else if (typeof(float) == type)
            {
                result = XmlConvert.ToString((float)value);
            }
            else if (typeof(ushort) == type)
            {
                result = XmlConvert.ToString((ushort)value);
            }
            else if (typeof(uint) == type)
            {
                result = XmlConvert.ToString((uint)value);
            }
            else if (typeof(ulong) == type)
            {
                result = XmlConvert.ToString((ulong)value);
            }
            else if (typeof(byte[]) == type)
            {
                byte[] bytearray = (byte[])value;
                // The XML form of a byte array is Base64, unlike the hex key form.
                result = Convert.ToBase64String(bytearray);
            }
            else
            {
                result = null;
                return false;
            }

            return true;
        }
    }
}

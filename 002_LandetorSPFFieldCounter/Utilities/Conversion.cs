using System;
using System.IO;
using System.Data;
using System.Text;
using System.Xml.Serialization;

namespace Landetor.SPF.Fields.Utilities
{
    /// <summary>
    /// Each NullTo method returns the caller's fallback for null and DBNull, and for an empty
    /// string only in NullToInteger and NullToDecimal. Any other value goes to Convert, which uses
    /// the current culture and throws on text it cannot parse.
    /// </summary>
    public static class Conversion
    {
        /// <summary>
        /// See if the object is DBNull.  If it is, then return a nonnull (date) value.
        /// </summary>
        /// <param name="vobjAnyObject">Object to return DateTime value from.</param>
        /// <param name="vdtmIfNullValue">Nonnull (date) value to replace a null reference.</param>
        public static DateTime NullToDate(object vobjAnyObject, DateTime vdtmIfNullValue)
        {
            // Check for null reference.
            if (vobjAnyObject == null)
            {
                return vdtmIfNullValue;
            }

            // Check for DBNull.
            if (vobjAnyObject == DBNull.Value)
            {
                // An empty string is not caught here, so it reaches Convert.ToDateTime and throws
                // a FormatException.
                return vdtmIfNullValue;
            }

            // If not, then if it can be converted to a DateTime, then return the result of the conversion.
            return Convert.ToDateTime(vobjAnyObject);
        }

        /// <summary>
        /// See if the object is null or DBNull.  If it is, then return a nonnull (string) value.
        /// </summary>
        /// <param name="vobjAnyObject">Object to return string value from.</param>
        /// <param name="vstrIfNullValue">Nonnull (string) value to replace a null reference.</param>
        public static string NullToString(object vobjAnyObject, string vstrIfNullValue)
        {
            // If the object is nullm then return the nonnull value.
            if (vobjAnyObject == null)
            {
                return vstrIfNullValue;
            }

            // If the object is DBNull, then return the nonnull value.
            if (vobjAnyObject == DBNull.Value)
            {
                return vstrIfNullValue;
            }

            // If not, then if it can be converted to a string, then return the result of the conversion.
            return Convert.ToString(vobjAnyObject);
        }

        /// <summary>
        /// See if the object is DBNull.  If it is, then return a nonnull (boolean) value.
        /// </summary>
        /// <param name="vobjAnyObject">Object to return boolean value from.</param>
        /// <param name="vblnIfNullValue">Nonnull (boolean) value to replace a null reference.</param>
        public static bool NullToBoolean(object vobjAnyObject, bool vblnIfNullValue)
        {
            // Check for null reference.
            if (vobjAnyObject == null)
            {
                return vblnIfNullValue;
            }

            // Check for DBNull.
            if (vobjAnyObject == DBNull.Value)
            {
                return vblnIfNullValue;
            }

            // Check for string value.
            if (vobjAnyObject is string)
            {
                // These tests must run before Convert.ToBoolean, which only accepts "True" or
                // "False" (any case) and would throw on "1", "0" or "on". The matches here are
                // case-sensitive, so "On" still goes to Convert.ToBoolean and throws.
                if (Convert.ToString(vobjAnyObject) == "1")
                {
                    return true;
                }
                if (Convert.ToString(vobjAnyObject) == "0")
                {
                    return false;
                }
                if (Convert.ToString(vobjAnyObject) == "on")
                {
                    return true;
                }
                // An empty string gives false, not the caller's fallback value.
                if (Convert.ToString(vobjAnyObject) == string.Empty)
                {
                    return false;
                }
                return Convert.ToBoolean(vobjAnyObject);
            }

            // If not, then if it can be converted to a boolean, then return the result of the conversion.
            return Convert.ToBoolean(vobjAnyObject);
        }

        /// <summary>
        /// See if the object is DBNull.  If it is, then return a nonnull (Int32) value.
        /// </summary>
        /// <param name="vobjAnyObject">Object to return integer value from.</param>
        /// <param name="vintIfNullValue">Nonnull (Int32) value to replace a null reference.</param>
        public static int NullToInteger(object vobjAnyObject, int vintIfNullValue)
        {
            // Check for null reference.
            if (vobjAnyObject == null)
            {
                return vintIfNullValue;
            }

            // Check for DBNull.
            if (vobjAnyObject == DBNull.Value)
            {
                return vintIfNullValue;
            }

            // Check for an empty string.
            if (vobjAnyObject.ToString() == string.Empty)
            {
                // The test uses ToString(), so any object that prints as empty also gets the
                // fallback. A whitespace-only string is not caught and throws.
                return vintIfNullValue;
            }

            // Try to return as an integer.
            return Convert.ToInt32(vobjAnyObject);
        }

        /// <summary>
        /// See if the object is DBNull.  If it is, then return a nonnull (decimal) value.
        /// </summary>
        /// <param name="vobjAnyObject">Object to return decimal value from.</param>
        /// <param name="vdecIfNullValue">Nonnull (decimal) value to replace a null reference.</param>
        public static decimal NullToDecimal(object vobjAnyObject, decimal vdecIfNullValue)
        {
            // Check for null reference.
            if (vobjAnyObject == null)
            {
                return vdecIfNullValue;
            }

            // Check for DBNull.
            if (vobjAnyObject == DBNull.Value)
            {
                return vdecIfNullValue;
            }

            // Check for an empty string.
            if (vobjAnyObject.ToString() == string.Empty)
            {
                return vdecIfNullValue;
            }

            // Try to return as an decimal.
            return Convert.ToDecimal(vobjAnyObject);
        }

        /// <summary>
        /// Serializes the Data Table to a string.
        /// </summary>
        /// <param name="vdtbTable">The Data Table to convert to a string.</param>
        public static string XmlSerialiseDataTable(DataTable vdtbTable)
        {
            if (vdtbTable == null)
            {
                // Pairs with XmlDeserialiseDataTable, which turns an empty string back into null.
                return string.Empty;
            }

            // Create and init the StringWriter and Serializer objects.
            StringBuilder sbdXml = new StringBuilder();
            // The writer fills sbdXml, which is read back below. The XML declaration states utf-16
            // because that is the encoding StringWriter reports.
            StringWriter sswXmlWriter = new StringWriter(sbdXml);
            // The table needs a TableName, because DataTable serialization throws an
            // InvalidOperationException when it is not set.
            XmlSerializer srlXML = new XmlSerializer(typeof(DataTable));

            // Serialize the Data Table.
            srlXML.Serialize(sswXmlWriter, vdtbTable);

            return sbdXml.ToString();
        }

        /// <summary>
        /// De-serializes the serialized Data Table from a string.
        /// </summary>
        /// <param name="vxmlSerialisedDataTable">The serialized Data Table to de-serialize.</param>
        public static DataTable XmlDeserialiseDataTable(string vxmlSerialisedDataTable)
        {
            if (string.IsNullOrEmpty(vxmlSerialisedDataTable))
            {
                return null;
            }

            // Create and init the StringReader and Serializer objects.
            StringReader xswXmlReader = new StringReader(vxmlSerialisedDataTable);
            XmlSerializer srlXML = new XmlSerializer(typeof(DataTable));

            // De-serialize the Data Table.
            return (DataTable)(srlXML.Deserialize(xswXmlReader));
        }
    }
}

/*
 * Turns loosely typed values, such as database fields that may hold null or DBNull, into typed
 * results with a fallback chosen by the caller, and round-trips objects through XML strings. Each
 * NullTo method returns its fallback for null or DBNull. The integer and decimal versions also
 * return it for an empty string form, and only then is the value handed to System.Convert, whose
 * exceptions reach the caller. NullToXML and XMLToObject form a pair: text written by one is read
 * back by the other when given the same type.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Landetor.PS.Snapshots
{
    /// <summary>
    /// Provides conversion methods used by various classes within the application.
    /// </summary>
    public static class Conversion
    {
        /// <summary>
        /// Converts an object (value) to date.
        /// </summary>
        public static DateTime NullToDate(object anyObject, DateTime vdtmIfNullValue)
        {
            if (anyObject == null)
            {
                return vdtmIfNullValue;
            }
                
            if (anyObject == DBNull.Value)
            {
                return vdtmIfNullValue;
            }

            // Strings are parsed with the current culture, and an empty or unparsable string
            // throws FormatException, since empty text is not treated as missing here.
            return Convert.ToDateTime(anyObject);
        }

        /// <summary>
        /// Converts an object (value) to string.
        /// </summary>
        public static string NullToString(object vobjAnyObject, string vstrIfNullValue)
        {
            if (vobjAnyObject == null)
            {
                return vstrIfNullValue;
            }
                
            if (vobjAnyObject == DBNull.Value)
            {
                return vstrIfNullValue;
            }

            return Convert.ToString(vobjAnyObject);
        }

        /// <summary>
        /// Converts an object (value) to boolean.
        /// </summary>
        public static bool NullToBoolean(object vobjAnyObject, bool vblnIfNullValue)
        {
            if (vobjAnyObject == null)
            {
                return vblnIfNullValue;
            }
                
            if (vobjAnyObject == DBNull.Value)
            {
                return vblnIfNullValue;
            }

            // Strings are matched in a fixed order: "1", "0" and "on" exactly as written, then
            // empty, then "yes" and "no" in any case; anything else goes to Convert.ToBoolean.
            bool vblnBoolean = false;

            if (vobjAnyObject.GetType() == typeof(System.String))
            {
                if (Convert.ToString(vobjAnyObject) == "1")
                {
                    vblnBoolean = true;
                }
                else
                {
                    if (Convert.ToString(vobjAnyObject) == "0")
                    {
                        vblnBoolean = false;
                    }
                    else
                    {
                        // Only lower-case "on" matches; "ON" falls past the yes/no checks to
                        // Convert.ToBoolean, which throws FormatException.
                        if (Convert.ToString(vobjAnyObject) == "on")
                        {
                            vblnBoolean = true;
                        }
                        else
                        {
                            if (Convert.ToString(vobjAnyObject) == string.Empty)
                            {
                                vblnBoolean = false;
                            }
                            else 
                            {
                                if(Convert.ToString(vobjAnyObject).ToLower() == "yes")
                                {
                                    vblnBoolean = true;
                                }
                                else
                                {
                                    if (Convert.ToString(vobjAnyObject).ToLower() == "no")
                                    {
                                        vblnBoolean = false;
                                    }
                                    else
                                    {
                                        // Convert.ToBoolean accepts "true" and "false" in any
                                        // case; text such as "2" or "y" throws FormatException.
                                        vblnBoolean = Convert.ToBoolean(vobjAnyObject);
                                    }
                                }
                            }                            
                        }
                    }
                }
            }
            else
            {
                // Numbers convert as nonzero to true, so 2 gives true and 0 gives false.
                vblnBoolean = Convert.ToBoolean(vobjAnyObject);
            }

            return vblnBoolean;
        }

        /// <summary>
        /// Converts an object (value) to integer.
        /// </summary>
        public static int NullToInteger(object vobjAnyObject, int vintIfNullValue)
        {
            if (vobjAnyObject == null)
            {
                return vintIfNullValue;
            }
                
            if (vobjAnyObject == DBNull.Value)
            {
                return vintIfNullValue;
            }

            // An empty string form counts as missing here, so "" returns the fallback instead of
            // throwing.
            if (vobjAnyObject.ToString() == string.Empty)
            {
                return vintIfNullValue;
            }

            // Fractional numbers round to even, so 12.5 gives 12 and 13.5 gives 14, while the
            // string "12.5" throws FormatException.
            return Convert.ToInt32(vobjAnyObject);
        }

        /// <summary>
        /// Converts an object (value) to decimal.
        /// </summary>
        public static decimal NullToDecimal(object vobjAnyObject, decimal vdecIfNullValue)
        {
            if (vobjAnyObject == null)
            {
                return vdecIfNullValue;
            }

            if (vobjAnyObject == DBNull.Value)
            {
                return vdecIfNullValue;
            }

            if (vobjAnyObject.ToString() == string.Empty)
            {
                return vdecIfNullValue;
            }

            return Convert.ToDecimal(vobjAnyObject);
        }

        /// <summary>
        /// Converts an object (value) to a XML String
        /// </summary>
        public static string NullToXML(object vobjAnyObject)
        {
            if (vobjAnyObject == null)
            {
                return string.Empty;
            }

            // The serializer is built from the runtime type, not the declared one, so a derived
            // object is written with its own type's members.
            XmlSerializer vobjXmlSerializer = new XmlSerializer(vobjAnyObject.GetType());

            using (StringWriter vobjStringWriter = new StringWriter())
            {
                vobjXmlSerializer.Serialize(vobjStringWriter, vobjAnyObject);

                return vobjStringWriter.GetStringBuilder().ToString();
            }
        }

        /// <summary>
        /// Converts a XML String to an object of the given type
        /// </summary>
        public static object XMLToObject(string xml, Type vobjType)
        {
            // Null or empty input gives null, the counterpart of NullToXML returning an empty
            // string for null.
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }

            // vobjType must match the root written by NullToXML, otherwise Deserialize throws
            // InvalidOperationException; callers cast the returned object.
            XmlSerializer vobjXmlSerializer = new XmlSerializer(vobjType);

            StringReader vobjStringReader = new StringReader(xml);

            XmlReaderSettings vobjReaderSettings = new XmlReaderSettings();
            // DTDs are skipped and no resolver is set, so parsing loads no external DTDs or
            // entities.
            vobjReaderSettings.DtdProcessing = DtdProcessing.Ignore;
            vobjReaderSettings.XmlResolver = null;

            using (XmlReader vobjXmlReader = XmlReader.Create(vobjStringReader, vobjReaderSettings))
            {
                return vobjXmlSerializer.Deserialize(vobjXmlReader);
            }
        }
    }
}

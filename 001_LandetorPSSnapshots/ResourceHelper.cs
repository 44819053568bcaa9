/*
 * Maps each ResourceElement value to a fixed message string for license and property messages.
 * GetLocalizedString is the public entry point and passes the value to GetResourceString, whose
 * switch holds the text.
 */
using Microsoft.SharePoint.Administration;
using System;
using System.Threading;
using Landetor.PS.Snapshots;

namespace Landetor.PS.Snapshots
{
    /// <summary>
    /// Contains resource strings.
    /// </summary>
    internal class ResourceHelper
    {
        /// <summary>
        /// Retrieves the resource element in the language of the current thread.
        /// </summary>
        public static string GetLocalizedString(ResourceElement venmResourceElement)
        {
            UInt32 vuintLanguageCode = Convert.ToUInt32(Thread.CurrentThread.CurrentUICulture.LCID);

            try
            {                
                return GetResourceString(venmResourceElement);
            }
            catch (Exception exException)
            {
                throw exException;
            }
        }

        /// <summary>
        /// Retrieves the specified resource string.
        /// </summary>
        private static string GetResourceString(ResourceElement venmResourceElement)
        {
            // A new ResourceElement value needs a matching case here; otherwise the default branch
            // throws an ApplicationException naming the value.
            switch (venmResourceElement)
            {
                case ResourceElement.License_GenerateRequestError:
                    return "Error generating license request";
                case ResourceElement.License_InstallError:
                    return "Error installing license";
                case ResourceElement.License_InvalidLicense:
                    return "Invalid license";
                case ResourceElement.License_WrongLicense:
                    return "Incorrect license";
                case ResourceElement.Message_PropertyMissing:
                    // This text carries a {0} placeholder, so callers must pass it through
                    // String.Format with the property name before showing it.
                    return "Property Name '{0}' does not exist.";
                case ResourceElement.Message_SelectLicense:
                    return "Please select a License file (example.lic)";
                case ResourceElement.Message_LicenseInstalled:
                    return "License has been installed";
                case ResourceElement.Message_TrialExtended:
                    return "Trial has been extended";
                case ResourceElement.Message_LicenseInvalidOrError:
                    return "The License file is not valid or there was an error installing the license";
                default:
                    throw new ApplicationException(String.Format("Unknown resource element '{0}' defined!", venmResourceElement.ToString()));
            }
        }
    }
}

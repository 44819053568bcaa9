/*
 * Provides a base class of SharePoint farm helpers: logging to ULS and to a Central Administration
 * list, string settings kept in the farm property bag, a list-based check-out lock, and SHA-256
 * checksums. List operations open the Central Administration site through GetCentralAdminSite and
 * dispose it when done. The lock runs as CheckOut, which waits through IsCheckedOut, claims
 * through ForceCheckOut and verifies through ConfirmCheckOut, followed by CheckIn with the same
 * key and the lastID that CheckOut returned. Log rows written by one instance share mSessionID, so
 * one session's entries can be grouped.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Threading;

namespace Landetor.SPF.LicenseManager
{
	public class SelvoBexBase
	{
		/// <summary>
		/// Takes the first site collection of the local Central Administration web application and
		/// reopens it by ID. The returned SPSite is a new object that survives the disposal of the
		/// one in the using block, so every caller must dispose it, as each caller here does with
		/// using.
		/// </summary>
		protected static SPSite GetCentralAdminSite()
		{
			using (var site = SPAdministrationWebApplication.Local.Sites[0])
			{
				return new SPSite(site.ID);
			}
		}


		#region logging

		/// <summary>
		/// Created once per instance, so every list log row written by the same object carries the
		/// same SessionID.
		/// </summary>
		Guid mSessionID = Guid.NewGuid();

		protected void LogInformation(string message)
		{
			ULSLoggingService.LogMessage("Information", message);
		}

		protected void LogWarning(string message)
		{
			ULSLoggingService.LogMessage("Warning", message);

		}
        /// <summary>
        /// Writes the exception to ULS first and then to the SelvoBexLog list. An exception thrown
        /// while writing the list row reaches the caller, but the ULS entry has already been
        /// written by then.
        /// </summary>
        internal void LogError(Exception error)
        {
            ULSLoggingService.LogError(error);
            LogErrorToList(error);
        }

		/// <summary>
		/// Adds one row to SelvoBexLog with the machine name as Title, the session ID and a UTC
		/// timestamp. HasErrorInformation is set to false to mark the row as plain information.
		/// </summary>
		private void LogToList(string message)
		{
			using (var site = GetCentralAdminSite())
			{
				using (var web = site.OpenWeb())
				{
					// Unsafe updates are switched on only for this write and switched off again
					// after item.Update.
					web.AllowUnsafeUpdates = true;

					var list = web.Lists["SelvoBexLog"];

					var item = list.AddItem();
					item[Microsoft.SharePoint.SPBuiltInFieldId.Title] = Environment.MachineName;
					item["SessionID"] = mSessionID.ToString();
					item["EntryDateTimeUTC"] = DateTime.UtcNow;
					item["ActionDescription"] = message;
					item["HasErrorInformation"] = false;
					item.Update();

					web.AllowUnsafeUpdates = false;
				}
			}
		}
		/// <summary>
		/// Writes the same columns as LogToList, but marks the row as an error and stores the full
		/// exception text.
		/// </summary>
		private void LogErrorToList(Exception error)
		{
			using (var site = GetCentralAdminSite())
			{
				using (var web = site.OpenWeb())
				{
					web.AllowUnsafeUpdates = true;

					var list = web.Lists["SelvoBexLog"];

					var item = list.AddItem();
					item[Microsoft.SharePoint.SPBuiltInFieldId.Title] = Environment.MachineName;
					item["SessionID"] = mSessionID.ToString();
					item["EntryDateTimeUTC"] = DateTime.UtcNow;
					// ActionDescription is capped at 255 characters. A 300-character message keeps
					// only its first 255, and the full message remains in ErrorInformation through
					// error.ToString().
					item["ActionDescription"] = error.Message.Length > 255 ? error.Message.Substring(0,255) : error.Message;
					item["ErrorInformation"] = error.ToString();
					item["HasErrorInformation"] = true;
					item.Update();

					web.AllowUnsafeUpdates = false;
				}
			}
		}

        #endregion logging

        #region properties

       
		/// <summary>
		/// Static, so SaveProperty calls are serialised across all instances in this process only.
		/// Other servers or processes can still write at the same time, which is why the
		/// concurrency retry exists.
		/// </summary>
		static readonly object savePropertyMethodLock = new object();

		/// <summary>
		/// Adds or overwrites a string value in the farm property bag and persists it with
		/// SPFarm.Local.Update. When SPFarm.Local.Update raises SPUpdatedConcurrencyException, the
		/// method waits 3 seconds and retries. Conflicts 1 through 30 are retried, about 90 seconds
		/// of sleeping in total, and the 31st conflict throws ApplicationException with the
		/// original exception as inner exception. Any other exception propagates at once.
		/// </summary>
		protected void SaveProperty(string vstrPropertyName, string vstrPropertyValue)
		{
			lock (savePropertyMethodLock)
			{

				var dtmStart = DateTime.Now;
				int conflictCount = 0;
				int maxRetries = 30;

				var blnDone = false;
				while (!blnDone)
				{
					// Assumes success for this pass, and only the concurrency catch sets blnDone
					// back to false to force another pass.
					blnDone = true;

					try
					{
						// When running inside a web request, unsafe updates are enabled on the
						// current web before the farm is changed and disabled again afterwards.
						// Outside a request there is no context and this step is skipped.
						if(SPContext.Current != null)
						{
							if(SPContext.Current.Web != null)
							{
								SPContext.Current.Web.AllowUnsafeUpdates = true;
								SPContext.Current.Web.Update();
							}
						}

						if (SPFarm.Local.Properties.ContainsKey(vstrPropertyName))
						{
							SPFarm.Local.Properties[vstrPropertyName] = vstrPropertyValue;
						}
						else
						{
							SPFarm.Local.Properties.Add(vstrPropertyName, vstrPropertyValue);
						}
						SPFarm.Local.Update();

						if (SPContext.Current != null)
						{
							if (SPContext.Current.Web != null)
							{
								SPContext.Current.Web.AllowUnsafeUpdates = false;
								SPContext.Current.Web.Update();
							}
						}
					}
					catch (SPUpdatedConcurrencyException sue)
					{
						if (conflictCount < maxRetries)
						{
							blnDone = false;
							conflictCount++;
							System.Threading.Thread.Sleep(3000);
						}
						else
						{
							throw new ApplicationException(String.Format("Property Save Error after {0} retries and {1} seconds", maxRetries, DateTime.Now.Subtract(dtmStart).TotalSeconds), sue);
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes a key from the farm property bag, with the same unsafe-update switching as
		/// SaveProperty but without the lock or concurrency retry. A missing key is not an error,
		/// and Update is still called.
		/// </summary>
		protected void DeleteProperty(string vstrPropertyName)
		{
			if (SPContext.Current != null)
			{
				if (SPContext.Current.Web != null)
				{
					SPContext.Current.Web.AllowUnsafeUpdates = true;
					SPContext.Current.Web.Update();
				}
			}

			if(SPFarm.Local.Properties.ContainsKey(vstrPropertyName))
			{
				SPFarm.Local.Properties.Remove(vstrPropertyName);
			}
			SPFarm.Local.Update();


			if (SPContext.Current != null)
			{
				if (SPContext.Current.Web != null)
				{
					SPContext.Current.Web.AllowUnsafeUpdates = false;
					SPContext.Current.Web.Update();
				}
			}
		}


		protected bool PropertyExists(string vstrPropertyName)
		{
			return SPFarm.Local.Properties.ContainsKey(vstrPropertyName);
		}

		/// <summary>
		/// Returns the stored value as a string. A missing key raises ApplicationException with the
		/// localized Message_PropertyMissing text formatted with the key name, so call
		/// PropertyExists first when absence is expected.
		/// </summary>
		protected string ReadProperty(string vstrPropertyName)
		{
			if (SPFarm.Local.Properties.ContainsKey(vstrPropertyName))
			{
				return (SPFarm.Local.Properties[vstrPropertyName].ToString());
			}
			else
				throw new ApplicationException(String.Format(ResourceManager.GetLocalizedString("Message_PropertyMissing"), vstrPropertyName));
		}


        #endregion properties

        #region Check In / Check Out

        /// <summary>
        /// Acquires the named lock for who and returns the LastID stored on the lock row, which the
        /// caller later passes back to CheckIn. The method first polls IsCheckedOut every 3 seconds
        /// for up to 5 minutes, then claims the lock with ForceCheckOut and confirms the claim once
        /// more. If that confirmation fails it throws rather than retrying.
        /// </summary>
        protected int CheckOut(string itemKey, string who, Guid checkOutKey)
        {
            LogInformation(string.Format("CheckOut(itemKey='{0}', who='{1}', checkOutkey='{2}')", itemKey, who, checkOutKey));
            var start = DateTime.UtcNow;
            // IsCheckedOut also releases a lock older than 60 minutes, so a stale holder stops
            // this wait.
            while (IsCheckedOut(itemKey))
            {
                if (start.AddMinutes(5) < DateTime.UtcNow)
                {
                    throw new ApplicationException(string.Format("Time-out occurred waiting for Check Out on '{0}' for '{1}'", itemKey, who));
                }
                Thread.Sleep(3000);
            }
            var lastID = ForceCheckOut(itemKey, who, checkOutKey);

            if (!ConfirmCheckOut(itemKey, who, checkOutKey, lastID))
            {
                throw new ApplicationException(string.Format("{0} could not get check out for {1}", who, itemKey));
            }

            LogInformation(string.Format("CheckOut for '{0}' took '{1}' seconds.", itemKey, DateTime.UtcNow.Subtract(start).Seconds));
            LogInformation(string.Format("Return CheckOut(itemKey='{0}', who='{1}', checkOutkey='{2}') lastID='{3}'", itemKey, who, checkOutKey, lastID));
            return lastID;
        }


        /// <summary>
        /// Loops until ConfirmCheckOut agrees that this caller holds the row, throwing once 5
        /// minutes of local time have passed. On each pass it finds the row whose Title equals
        /// itemKey, creating it with lastID 0 when there is none, and writes Who, CheckedOut,
        /// CheckOutDateUTC and CheckOutKey.
        /// </summary>
        protected int ForceCheckOut(string itemKey, string who, Guid checkOutKey)
        {
            LogInformation(string.Format("ForceCheckOut(itemKey='{0}', who='{1}', checkOutkey='{2}')", itemKey, who, checkOutKey));
            var lastID = 0;
            var confirmedCheckOut = false;
            var start = DateTime.Now;
            while (!confirmedCheckOut)
            {
                // Reset on every pass so a LastID read on an earlier pass is never confirmed
                // against a row created or changed since.
                lastID = 0;
                if (!confirmedCheckOut)
                {
                    if (start.AddMinutes(5) < DateTime.Now)
                    {
                        throw new ApplicationException(
                            string.Format("Timeout reached on Force Check Out for '{0}' by '{1}' with Key '{2}'",
                            itemKey, who, checkOutKey));
                    }
                }

                try
                {
                    using (var site = GetCentralAdminSite())
                    {
                        using (var web = site.OpenWeb())
                        {
                            var list = web.Lists["SelvoBexCheckInCheckOut"];
                            var query = new SPQuery();
                            // The key is XML-escaped before it is placed into the CAML query, so
                            // characters such as & or < in itemKey match literally.
                            query.ViewXml = string.Format(
                                @"<View><Query><Where><Eq><FieldRef Name=""Title""/><Value Type=""Text"">{0}</Value></Eq></Where></Query></View>",
                                SecurityElement.Escape(itemKey));
                            query.ViewAttributes = "Scope='RecursiveAll'";
                            var searchresults = list.GetItems(query);
                            SPListItem item = null;

                            if (searchresults.Count > 1)
                            {
                                throw new ApplicationException(string.Format("Duplicate ItemKey '{0}' found!", itemKey));
                            }
                            else if (searchresults.Count == 1)
                            {
                                item = searchresults[0];

                                // Someone else currently holds the row. The method waits 5 seconds
                                // and starts a new pass, which checks the timeout again and skips
                                // confirmation for this pass.
                                if (Convert.ToBoolean(item["CheckedOut"]))
                                {
                                    Thread.Sleep(5000);
                                    continue;
                                }
                                lastID = Convert.ToInt32(item["LastID"]);
                            }
                            else
                            {
                                item = list.AddItem();
                                item[Microsoft.SharePoint.SPBuiltInFieldId.Title] = itemKey;
                            }


                            item["Who"] = who;
                            item["CheckedOut"] = true;
                            item["CheckOutDateUTC"] = System.DateTime.UtcNow;
                            item["CheckOutKey"] = checkOutKey.ToString();
                            item.Update();
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogError(ex);
                }



                // A concurrent writer may have overwritten the row between the read and the
                // Update, so success is decided only by re-reading the row.
                confirmedCheckOut = ConfirmCheckOut(itemKey, who, checkOutKey, lastID);
            }

            LogInformation(string.Format("Return ForceCheckOut(itemKey='{0}', who='{1}', checkOutkey='{2}') lastID='{3}'", itemKey, who, checkOutKey, lastID));
            return lastID;
        }

        /// <summary>
        /// Releases the lock only when the row's CheckOutKey equals checkOutKey, and stores lastID
        /// as the row's new LastID. A missing row, duplicate rows or a different key throw
        /// ApplicationException. Who and CheckOutKey are left on the row, and only CheckedOut is
        /// cleared.
        /// </summary>
        protected void CheckIn(string itemKey, int lastID, Guid checkOutKey)
        {
            LogInformation(string.Format("CheckIn(itemKey='{0}', lastID='{1}', checkOutkey='{2}')", itemKey, lastID, checkOutKey));
            var start = DateTime.UtcNow;

            using (var site = GetCentralAdminSite())
            {
                using (var web = site.OpenWeb())
                {
                    var list = web.Lists["SelvoBexCheckInCheckOut"];
                    var query = new SPQuery();
                    query.ViewXml = string.Format(
                        @"<View><Query><Where><Eq><FieldRef Name=""Title""/><Value Type=""Text"">{0}</Value></Eq></Where></Query></View>",
                        SecurityElement.Escape(itemKey));
                    query.ViewAttributes = "Scope='RecursiveAll'";
                    var searchresults = list.GetItems(query);
                    SPListItem item = null;

                    if (searchresults.Count > 1)
                    {
                        throw new ApplicationException(string.Format("Duplicate ItemKey '{0}' found!", itemKey));
                    }
                    else if (searchresults.Count == 0)
                    {
                        throw new ApplicationException(string.Format("Could not locate ItemKey '{0}' to check it in", itemKey));
                    }
                    else
                    {
                        item = searchresults[0];
                        if(Guid.Parse(item["CheckOutKey"].ToString()) != checkOutKey){
                            throw new ApplicationException(string.Format("'{0}' was not checked out by this CheckOut Key '{1}'", itemKey, checkOutKey));
                        }
                    }

                    item["CheckedOut"] = false;
                    item["LastID"] = lastID;
                    item.Update();
                }
            }

            LogInformation(string.Format("CheckIn for '{0}' took '{1}' seconds.", itemKey, DateTime.UtcNow.Subtract(start).Seconds));
        }

        /// <summary>
        /// Clears CheckedOut and resets LastID to 0 without checking who holds the row.
        /// IsCheckedOut calls it for stale locks. When no row exists the method returns silently,
        /// before the return and warning log entries.
        /// </summary>
        private void ForceCheckIn(string itemKey)
        {
            LogInformation(string.Format("ForceCheckIn(itemKey='{0}')", itemKey));
            var start = DateTime.UtcNow;

            using (var site = GetCentralAdminSite())
            {
                using (var web = site.OpenWeb())
                {
                    var list = web.Lists["SelvoBexCheckInCheckOut"];
                    var query = new SPQuery();
                    query.ViewXml = string.Format(
                        @"<View><Query><Where><Eq><FieldRef Name=""Title""/><Value Type=""Text"">{0}</Value></Eq></Where></Query></View>",
                        SecurityElement.Escape(itemKey));
                    query.ViewAttributes = "Scope='RecursiveAll'";
                    var searchresults = list.GetItems(query);
                    SPListItem item = null;

                    if (searchresults.Count > 1)
                    {
                        throw new ApplicationException(string.Format("Duplicate ItemKey '{0}' found!", itemKey));
                    }
                    else if (searchresults.Count == 0)
                    {
                        return;
                    }
                    else
                    {
                        item = searchresults[0];
                    }

                    item["CheckedOut"] = false;
                    item["LastID"] = 0;
                    item.Update();
                }
            }
            LogInformation(string.Format("Return ForceCheckIn(itemKey='{0}')", itemKey));
            LogWarning(string.Format("ForceCheckIn for '{0}'.", itemKey));
        }

        /// <summary>
        /// Sleeps 3 seconds first, giving concurrent claimants' writes time to land, then re-reads
        /// the row. It returns true only when CheckedOut is set and Who, CheckOutKey and LastID all
        /// match the given values. A missing row gives false, and duplicate rows throw.
        /// </summary>
        protected bool ConfirmCheckOut(string itemKey, string who, Guid checkOutKey, int verifyLastItemID)
        {
            LogInformation(string.Format("ConfirmCheckOut(itemKey='{0}', who='{1}', checkOutkey='{2}')", itemKey, who, checkOutKey));
            Thread.Sleep(3000);
            var confirmedCheckOut = false;

            using (var site = GetCentralAdminSite())
            {
                using (var web = site.OpenWeb())
                {
                    var list = web.Lists["SelvoBexCheckInCheckOut"];
                    var query = new SPQuery();
                    query.ViewXml = string.Format(
                        @"<View><Query><Where><Eq><FieldRef Name=""Title""/><Value Type=""Text"">{0}</Value></Eq></Where></Query></View>",
                        SecurityElement.Escape(itemKey));
                    query.ViewAttributes = "Scope='RecursiveAll'";
                    var searchresults = list.GetItems(query);
                    SPListItem item = null;

                    if (searchresults.Count > 1)
                    {
                        throw new ApplicationException(string.Format("Duplicate ItemKey '{0}' found!", itemKey));
                    }
                    else if (searchresults.Count == 0)
                    {
                        confirmedCheckOut = false;
                    }
                    else
                    {
                        item = searchresults[0];

                        if (!Convert.ToBoolean(item["CheckedOut"]))
                        {
                            confirmedCheckOut = false;
                        }
                        else if (Convert.ToString(item["Who"]) != who)
                        {
                            confirmedCheckOut = false;
                        }
                        else if (Guid.Parse(item["CheckOutKey"].ToString()) != checkOutKey)
                        {
                            confirmedCheckOut = false;
                        }
                        else if (Convert.ToInt32(item["LastID"]) != verifyLastItemID)
                        {
                            confirmedCheckOut = false;
                        }
                        else
                        {
                            confirmedCheckOut = true;
                        }
                    }
                }
            }
            LogInformation(string.Format("Return ConfirmCheckOut(itemKey='{0}', who='{1}', checkOutkey='{2}') result='{3}'", itemKey, who, checkOutKey, confirmedCheckOut));
            return confirmedCheckOut;
        }

        /// <summary>
        /// Reports whether the row for itemKey is held. A missing row counts as not held. A held
        /// row whose CheckOutDateUTC is more than 60 minutes old is force-checked-in and reported
        /// as free. For example, a row claimed at 10:00 UTC and read at 11:01 UTC is released and
        /// false is returned.
        /// </summary>
        protected bool IsCheckedOut(string itemKey)
        {
            LogInformation(string.Format("IsCheckedOut(itemKey='{0}')", itemKey));

            var checkedOut = true;
            var dtCheckOutDateUTC = DateTime.UtcNow;
            using (var site = GetCentralAdminSite())
            {
                using (var web = site.OpenWeb())
                {
                    var list = web.Lists["SelvoBexCheckInCheckOut"];
                    var query = new SPQuery();
                    query.ViewXml = string.Format(
                        @"<View><Query><Where><Eq><FieldRef Name=""Title""/><Value Type=""Text"">{0}</Value></Eq></Where></Query></View>",
                        SecurityElement.Escape(itemKey));
                    query.ViewAttributes = "Scope='RecursiveAll'";
                    var searchresults = list.GetItems(query);

                    if (searchresults.Count > 1)
                    {
                        throw new ApplicationException(string.Format("Duplicate ItemKey '{0}' found!", itemKey));
                    }
                    if (searchresults.Count == 0)
                    {
                        LogInformation(string.Format("Return IsCheckedOut(itemKey='{0}') result='false'", itemKey));
                        return false;
                    }
                    var item = searchresults[0];
                    checkedOut = Convert.ToBoolean(item["CheckedOut"]);
                    dtCheckOutDateUTC = Convert.ToDateTime(item["CheckOutDateUTC"]);
                }
            }

            // The age test runs after the site and web have been disposed, so ForceCheckIn opens
            // its own connection.
            if (checkedOut)
            {
                if (dtCheckOutDateUTC.AddMinutes(60) < DateTime.UtcNow)
                {
                    LogWarning(string.Format("CheckOut for '{0}' is discarding the previous check out as it is over 60 minutes old.", itemKey));
                    ForceCheckIn(itemKey);
                    LogInformation(string.Format("Return isCheckedOut(itemKey='{0}') result='false'", itemKey));
                    return false;
                }
                LogInformation(string.Format("Return IsCheckedOut(itemKey='{0}') result='true'", itemKey));
                return true;
            }
            LogInformation(string.Format("Return IsCheckedOut(itemKey='{0}') result='false'", itemKey));
            return false;
        }
        #endregion Check In / Check Out


        #region checksum

        /// <summary>
        /// Hashes the whole stream with SHA-256 from position 0, whatever the current position is,
        /// and so needs a seekable stream. The stream is left positioned at its end. The result is
        /// the 32-byte hash as 64 uppercase hex characters without separators.
        /// </summary>
        protected string CalcCheckSum(Stream stream)
        {
            stream.Position = 0;

            SHA256Managed sha256 = new SHA256Managed();
            byte[] hash = sha256.ComputeHash(stream);
            stream.Position = stream.Length;

            // BitConverter produces pairs such as "3F-A0", and removing the dashes gives "3FA0".
            return BitConverter.ToString(hash).Replace("-", string.Empty);
        }

        #endregion checksum
    }
}

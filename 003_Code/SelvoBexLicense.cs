/*
 * Works out one product's licence state from its install date, an optional trial extension in the
 * property bag, and a checksum-chained ledger of credit and consumption rows in the
 * SelvoBexTransactions list. GetLicenseState verifies the chain before reading the balance, and
 * WriteTransaction refuses to append once the ledger is marked violated. Each new row stores the
 * running balance and a checksum over its fields and the previous row's checksum, and it is
 * written between CheckOut and CheckIn with a fresh key. ActivateOrExtend decrypts a vendor
 * licence that either adds credits or extends the trial.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;

namespace Landetor.SPF.LicenseManager
{
	/// <summary>
	/// The licence of one SelvoBex product: its trial, and its ledger of credits and consumption (SelvoBexTransactions).
	/// </summary>
	internal class SelvoBexLicense : SelvoBexBase
	{
		/// <summary>
		/// Added to any trial extension days and counted from InstallDateUTC: with 15 extension
		/// days the trial ends 45 days after install.
		/// </summary>
		internal const int TRIAL_DAYS = 30;

		// The vendor's licence key: licences are encrypted with it, and only a licence that decrypts with it is accepted.
		const string LICENSE_KEY = "YOUR_LICENSE_KEY";
		const string LICENSE_IV = "YOUR_LICENSE_IV";

		/// <summary>
		/// The Title of every ledger row and the prefix of the property-bag key; never null or
		/// empty once constructed.
		/// </summary>
		private string mstrAppCode;

		public SelvoBexLicense(string appCode)
		{
			if (string.IsNullOrEmpty(appCode))
			{
				throw new ArgumentNullException("appCode");
			}
			mstrAppCode = appCode;
		}

		public SelvoBexLicense(Assembly productAssembly)
			: this(productAssembly.GetName().Name)
		{
		}

		#region state

		public LicenseState GetLicenseState()
		{
			try
			{
				var product = SelvoBexProduct.GetProduct(mstrAppCode);
				var transactions = ListTransactions();
				// A recorded tampered ID short-circuits the condition, so VerifyLedger, which
				// writes to items, runs only while no row is marked.
				if (Convert.ToInt32(product["TamperedTransactionID"]) > 0 || !VerifyLedger(product, transactions))
				{
					return LicenseState.Violated;
				}

				// Once any row has a positive quantity, credits exist and the trial no longer
				// applies: the state then depends only on the balance.
				if (transactions.Any(t => Convert.ToInt32(t["TransactionQuantity"]) > 0))
				{
					return Balance(transactions) > 0 ? LicenseState.SubscriptionActive : LicenseState.CreditsConsumed;
				}
				return TrialDaysRemaining() > 0 ? LicenseState.TrialLicense : LicenseState.TrialExpired;
			}
			catch (Exception ex)
			{
				LogError(ex);
				return LicenseState.Error;
			}
		}

		public int TrialDaysRemaining()
		{
			// Ceiling counts a started day as a whole day: 1.2 days left gives 2, while a past end
			// date gives a negative value that Max clamps to 0.
			return Math.Max(0, (int)Math.Ceiling(TrialEndDateUTC().Subtract(DateTime.UtcNow).TotalDays));
		}

		public DateTime EstimateSubscriptionExpiryDate()
		{
			var balance = Balance(ListTransactions());
			// A positive balance is divided by the farm's daily core consumption, with Max(1, ...)
			// guarding a count of zero: 300 credits on 12 cores gives 25 days from now. Otherwise
			// the trial end is returned.
			if (balance > 0)
			{
				// credits are consumed once a day per licensed core
				return DateTime.Now.AddDays((double)balance / Math.Max(1, GetFarmCPUCount()));
			}
			return TrialEndDateUTC().ToLocalTime();
		}

		public int GetFarmServerCount()
		{
			// Servers whose stored role is Invalid are left out here and in the CPU count.
			return SelvoBexServer.ListActiveServers().Cast<SPListItem>().Count(s => ServerRole(s) != SPServerRole.Invalid);
		}

		public int GetFarmCPUCount()
		{
			// Search and Custom servers count as one core whatever they have: a 16-core
			// application server plus a 4-core search server sum to 17.
			return SelvoBexServer.ListActiveServers().Cast<SPListItem>().Where(s => ServerRole(s) != SPServerRole.Invalid)
				.Sum(s => ServerRole(s) == SPServerRole.Search || ServerRole(s) == SPServerRole.Custom ? 1 : Convert.ToInt32(s["LogicalCPUCoreCount"]));
		}

		private static SPServerRole ServerRole(SPListItem server)
		{
			// The list stores the role as its integer value, which is cast back to SPServerRole.
			return (SPServerRole)Convert.ToInt32(server["ServerRoleEnumInt"]);
		}

		private DateTime TrialEndDateUTC()
		{
			var product = SelvoBexProduct.GetProduct(mstrAppCode);
			// The extension property is absent until a licence extends the trial. Once present it
			// must parse as an int, or int.Parse throws and GetLicenseState reports Error.
			var extensionDays = PropertyExists(mstrAppCode + "_TrialExtensionDays") ? int.Parse(ReadProperty(mstrAppCode + "_TrialExtensionDays")) : 0;
			return Convert.ToDateTime(product["InstallDateUTC"]).AddDays(TRIAL_DAYS + extensionDays);
		}

		#endregion state

		#region activation

		public string GenerateActivationRequest()
		{
			var product = SelvoBexProduct.GetProduct(mstrAppCode);
			var request = new
			{
				AppCode = mstrAppCode,
				FarmID = SPFarm.Local.Id,
				ServerCount = GetFarmServerCount(),
				CPUCount = GetFarmCPUCount(),
				InstallDateUTC = Convert.ToDateTime(product["InstallDateUTC"]),
				LicenseState = Conversions.ConvertLicenseStateToText(GetLicenseState()),
				Balance = Balance(ListTransactions()),
				RequestDateUTC = DateTime.UtcNow,
			};
			// Encrypted with EncryptStringNotSecure, not with the licence key and IV that
			// ActivateOrExtend decrypts with.
			return Crypto.EncryptStringNotSecure(JsonConvert.SerializeObject(request));
		}

		/// <summary>
		/// Applies a licence from the vendor: true when credits were added, false when the trial was extended; throws when it is not valid.
		/// </summary>
		public bool ActivateOrExtend(string licenceData)
		{
			// Whatever DecryptString or JObject.Parse throws on data that was not encrypted with
			// this key and IV reaches the caller.
			var license = JObject.Parse(Crypto.DecryptString(licenceData, LICENSE_KEY, LICENSE_IV));
			// Both AppCode and FarmID must match, so a licence for another product or another farm
			// is refused.
			if ((string)license["AppCode"] != mstrAppCode || (Guid)license["FarmID"] != SPFarm.Local.Id)
			{
				throw new ApplicationException(string.Format("The licence is not for '{0}' on this farm.", mstrAppCode));
			}

			// Credits take priority: a licence with positive credits adds a ledger row and ignores
			// any TrialExtensionDays.
			var credits = (int)license["Credits"];
			if (credits > 0)
			{
				// An empty server name and zero cores mark a credit row; its positive quantity is
				// what moves GetLicenseState off the trial.
				WriteTransaction(string.Empty, 0, credits, "Activation " + (string)license["ActivationID"]);
				return true;
			}
			// Replaces the stored extension rather than adding to it, so licences of 10 and then
			// 20 days give 20, not 30.
			SaveProperty(mstrAppCode + "_TrialExtensionDays", ((int)license["TrialExtensionDays"]).ToString());
			return false;
		}

		#endregion activation

		#region ledger

		public void LogProductConsumption(string serverName, int coreCount)
		{
			// Consumption is a negative quantity equal to the core count: 8 cores lower the
			// balance by 8.
			WriteTransaction(serverName, coreCount, -coreCount, string.Format("Consumption of {0} logical CPU cores on '{1}'", coreCount, serverName));
		}

		private void WriteTransaction(string serverName, int coreCount, int quantity, string description)
		{
			// Reading the state also verifies the chain, so a broken row is marked before anything
			// is appended; the state is also stored on the new row.
			var state = GetLicenseState();
			if (state == LicenseState.Violated)
			{
				throw new ApplicationException(string.Format("The SelvoBex ledger of '{0}' has been tampered with.", mstrAppCode));
			}

			var checkOutKey = Guid.NewGuid();
			// The code uses the returned value as the ID of the last row to chain onto, with 0
			// meaning none. CheckIn in finally releases with the same key even when the write
			// throws.
			var lastID = CheckOut(mstrAppCode, Environment.MachineName, checkOutKey);
			try
			{
				using (var site = GetCentralAdminSite())
				{
					using (var web = site.OpenWeb())
					{
						var list = web.Lists["SelvoBexTransactions"];
						var previous = lastID > 0 ? list.GetItemById(lastID) : null;

						var item = list.AddItem();
						item[SPBuiltInFieldId.Title] = mstrAppCode;
						item["TransactionDateUTC"] = DateTime.UtcNow;
						item["ServerName"] = serverName;
						item["LogicalCPUQuantity"] = coreCount;
						item["TransactionQuantity"] = quantity;
						item["LicenseState"] = Conversions.ConvertLicenseStateToText(state);
						item["Description"] = description;
						// Running balance: a previous total of 100 plus a quantity of -8 gives 92,
						// and the first row starts from 0.
						item["CumulativeUnitCount"] = (previous == null ? 0 : Convert.ToInt32(previous["CumulativeUnitCount"])) + quantity;
						// The previous checksum is decrypted to its plain form, so each row's
						// checksum covers the whole chain before it. It is computed before Update
						// from the values set above.
						item["CumulativeCheckSum"] = Crypto.EncryptStringNotSecure(CalcTransactionCheckSum(item, previous == null ? string.Empty : Crypto.DecryptStringNotSecure(Convert.ToString(previous["CumulativeCheckSum"]))));
						item["TamperedWith"] = false;
						item.Update();
						// Passes the new row's ID to CheckIn; if the write fails, the earlier ID
						// goes back instead.
						lastID = item.ID;
					}
				}
			}
			finally
			{
				CheckIn(mstrAppCode, lastID, checkOutKey);
			}
		}

		private SPListItem[] ListTransactions()
		{
			using (var site = GetCentralAdminSite())
			{
				using (var web = site.OpenWeb())
				{
					var query = new SPQuery();
					// Escape keeps characters such as < or & in the app code from breaking the
					// CAML query.
					query.ViewXml = string.Format(@"<View><Query><Where><Eq><FieldRef Name=""Title""/><Value Type=""Text"">{0}</Value></Eq></Where></Query></View>", SecurityElement.Escape(mstrAppCode));
					// RecursiveAll also returns rows kept inside folders.
					query.ViewAttributes = "Scope='RecursiveAll'";
					// Sorting by ID makes verification follow insertion order and makes Last() the
					// newest row.
					return web.Lists["SelvoBexTransactions"].GetItems(query).Cast<SPListItem>().OrderBy(t => t.ID).ToArray();
				}
			}
		}

		private static int Balance(SPListItem[] transactions)
		{
			// The balance is the newest row's stored running total, not a sum of quantities; with
			// no rows it is 0.
			return transactions.Length == 0 ? 0 : Convert.ToInt32(transactions.Last()["CumulativeUnitCount"]);
		}

		/// <summary>
		/// Follows the checksum chain of the product's transactions; marks the first one that does not verify.
		/// </summary>
		private bool VerifyLedger(SPListItem product, SPListItem[] transactions)
		{
			// The first row chains from an empty string, matching WriteTransaction.
			var previousCheckSum = string.Empty;
			foreach (var transaction in transactions)
			{
				var checkSum = CalcTransactionCheckSum(transaction, previousCheckSum);
				// A row fails when it is already marked, or when its stored checksum, decrypted,
				// differs from the recomputed one.
				if (Convert.ToBoolean(transaction["TamperedWith"]) || checkSum != Crypto.DecryptStringNotSecure(Convert.ToString(transaction["CumulativeCheckSum"])))
				{
					transaction["TamperedWith"] = true;
					transaction.Update();
					// Marking saves both the row and the product's TamperedTransactionID, so later
					// GetLicenseState calls return Violated without verifying again.
					product["TamperedTransactionID"] = transaction.ID;
					product.Update();
					return false;
				}
				// The recomputed value, not the stored one, carries the chain forward.
				previousCheckSum = checkSum;
			}
			return true;
		}

		private string CalcTransactionCheckSum(SPListItem transaction, string previousCheckSum)
		{
			using (var stream = new MemoryStream())
			{
				using (var bwriter = new BinaryWriter(stream))
				{
					// Field order and types must stay exactly as the rows were written, or every
					// existing checksum stops matching. BinaryWriter length-prefixes strings, so
					// text cannot shift from one field into the next.
					bwriter.Write(previousCheckSum);
					bwriter.Write(Convert.ToString(transaction[SPBuiltInFieldId.Title]));
					bwriter.Write(Convert.ToDateTime(transaction["TransactionDateUTC"]).ToBinary());
					bwriter.Write(Convert.ToString(transaction["ServerName"]));
					bwriter.Write(Convert.ToInt32(transaction["LogicalCPUQuantity"]));
					bwriter.Write(Convert.ToInt32(transaction["TransactionQuantity"]));
					bwriter.Write(Convert.ToInt32(transaction["CumulativeUnitCount"]));
					// Pushes any buffered bytes into the stream before CalcCheckSum receives it.
					bwriter.Flush();

					return CalcCheckSum(stream);
				}
			}
		}

		#endregion ledger
	}
}

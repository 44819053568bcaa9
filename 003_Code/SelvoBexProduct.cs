/*
 * Registers a product, identified by the simple name of its assembly, as a row in the
 * SelvoBexProducts list on the Central Administration site, and reads those rows back.
 * Registration reads the product description from the assembly's AssemblyProductAttribute and
 * upserts the row under elevated privileges. The license state check is passed on to
 * SelvoBexLicense, built from the same assembly. The static ListProducts and GetProduct read the
 * list directly without needing an instance.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security;

namespace Landetor.SPF.LicenseManager
{
	/// <summary>
	/// Inherits the Central Administration site access and the logging and lock helpers from
	/// SelvoBexBase.
	/// </summary>
	public class SelvoBexProduct : SelvoBexBase
	{
		private Assembly mProductAssembly;

		#region Install/Update

		public SelvoBexProduct(System.Reflection.Assembly productAssembly)
		{
			mProductAssembly = productAssembly;
		}

		/// <summary>
		/// The assembly's simple name becomes the app code stored as the row Title. The description
		/// comes from the first AssemblyProductAttribute, and is empty when the assembly has none.
		/// </summary>
		public void RegisterSelvoBexProduct(string appVersion)
		{
			var appCode = mProductAssembly.GetName().Name;
			var appDescription = string.Empty;
			var attributes = mProductAssembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
			if (attributes.Length > 0)
			{
				var productAttribute = attributes[0] as AssemblyProductAttribute;
				appDescription = productAttribute.Product;
			}

			// Runs with elevated privileges, so the list write uses the process identity rather
			// than the calling user.
			SPSecurity.RunWithElevatedPrivileges(delegate ()
			{
				EnsureProductRegistration(appCode, appDescription, appVersion);
			});

		}

		public void UnregisterSelvoBexProduct()
		{
			var appCode = mProductAssembly.GetName().Name;
		}
		#endregion Install/Update


		public LicenseState CheckProductLicenseState()
		{
			var appCode = mProductAssembly.GetName().Name;
			var lic = new SelvoBexLicense(mProductAssembly);
			return lic.GetLicenseState();
		}

		/// <summary>
		/// Upserts the product row keyed by app code, and duplicate rows raise
		/// ApplicationException. InstallDateUTC and TamperedTransactionID = 0 are set only when the
		/// row is created, so re-registering keeps them and refreshes only Description and
		/// SelvoBexAppVersion.
		/// </summary>
		private void EnsureProductRegistration(string appCode, string appDescription, string appVersion)
		{
			using (var site = GetCentralAdminSite())
			{
				using (var web = site.OpenWeb())
				{
					var list = web.Lists["SelvoBexProducts"];
					var query = new SPQuery();
					var strCAML = @"<View><Query><Where><Eq><FieldRef Name='Title'/><Value Type='Text'>{0}</Value></Eq></Where></Query></View>";
					query.ViewXml = string.Format(strCAML, SecurityElement.Escape(appCode));
					query.ViewAttributes = "Scope='RecursiveAll'";
					var searchresults = list.GetItems(query);
					var item = (SPListItem)null;

					if (searchresults.Count > 1)
					{
						throw new ApplicationException(string.Format("Duplicate App Codes '{0}' found!", appCode));
					}
					else if (searchresults.Count == 1)
					{
						item = searchresults[0];
					}
					else
					{
						item = list.AddItem();
						item[Microsoft.SharePoint.SPBuiltInFieldId.Title] = appCode;
						item["InstallDateUTC"] = DateTime.UtcNow;
						item["TamperedTransactionID"] = 0;
					}

					item["Description"] = appDescription;
					item["SelvoBexAppVersion"] = appVersion;
					item.Update();

				}
			}
		}

		#region Management


		/// <summary>
		/// Collects every item of SelvoBexProducts in list order, with no filtering.
		/// </summary>
		internal static List<SPListItem> ListProducts()
		{
			var products = new List<SPListItem>();
			using (var site = GetCentralAdminSite())
			{
				using (var web = site.OpenWeb())
				{
					var list = web.Lists["SelvoBexProducts"];

					foreach (SPListItem item in list.Items)
					{
						products.Add(item);
					}
				}
			}
			return products;
		}

		/// <summary>
		/// Returns the single row whose Title equals appCode. It throws ApplicationException when
		/// there are duplicates or when no row exists.
		/// </summary>
		internal static SPListItem GetProduct(string appCode)
		{
			using (var site = GetCentralAdminSite())
			{
				using (var web = site.OpenWeb())
				{
					var list = web.Lists["SelvoBexProducts"];
					var query = new SPQuery();
					var strCAML = @"<View><Query><Where><Eq><FieldRef Name='Title'/><Value Type='Text'>{0}</Value></Eq></Where></Query></View>";
					query.ViewXml = string.Format(strCAML, SecurityElement.Escape(appCode));
					query.ViewAttributes = "Scope='RecursiveAll'";
					var searchresults = list.GetItems(query);

					if (searchresults.Count > 1)
					{
						throw new ApplicationException(string.Format("Duplicate App Codes '{0}' found!", appCode));
					}
					else if (searchresults.Count == 1)
					{
						return searchresults[0];
					}

				}
			}
			throw new ApplicationException(string.Format("Could not find item with appCode '{0}'", appCode));
		}
		#endregion management
	}
}

/*
 * Drives the Counter's seed page, column pages, items page and JSON service through the shared
 * host, all on the one Invoices list the host created. Seeds and columns persist between tests, so
 * each test uses its own seed and column names. Browser methods change and return the same object,
 * so a variable holding a page always shows its latest response.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Landetor.Tests.Host
{
    /// <summary>The Counter field's seed page, editor control and service, and the site's list pages, opened through the host
    /// on the content site's "Invoices" list.</summary>
    public class CounterPagesTests
    {
        /// <summary>
        /// Found once, on first use, which also starts the host. The list's ID is read from its
        /// link on the site's home page.
        /// </summary>
        static readonly string mstrList = Regex.Match(new Browser().Get(Host.Site + "/").Html, "List=([0-9a-f-]+)\">Invoices<").Groups[1].Value;

        /// <summary>The new column page with the Counter's editor control.</summary>
        static Browser NewColumn(string vstrQuery = "")
        {
            return new Browser().Get(Host.Site + "/_layouts/FldNewEx.aspx?List=" + mstrList + "&FieldTypeParam=TAFieldCounter" + vstrQuery);
        }

        /// <summary>SeedSettings.aspx with the query string the editor's "Manage seeds" link gives it.</summary>
        static Browser Seeds(string vstrQuery = "")
        {
            // SeedSettings needs the web's ID, which is taken from a hidden field on the new
            // column page.
            var strWeb = Regex.Match(NewColumn().Html, "hdnWebGuid\" value=\"([^\"]+)\"").Groups[1].Value;
            return new Browser().Get(Host.Site + "/_layouts/15/Landetor.SPF.Fields.Counter/SeedSettings.aspx?Site=" + Uri.EscapeDataString(Host.Site)
                + "&Web=" + strWeb + "&List=" + mstrList + "&UserEditable=false&SelectedScope=List&FieldTypeParam=TAFieldCounter&DisplayNameParam=No" + vstrQuery);
        }

        static Browser Click(Browser page, string vstrImageButton)
        {
            // An image button posts only its click coordinates, sent as name.x and name.y.
            return page.Post(null, vstrImageButton + ".x=1", vstrImageButton + ".y=1");
        }

        /// <summary>Fills the seed row being edited (inputs by column title) and clicks its Update image.</summary>
        static Browser Update(Browser page, params string[] varrValues)
        {
            // The row being edited is the only one with a save image. Its inputs are found by
            // their title, and each value is posted under the input's full form name.
            var strUpdate = Regex.Match(page.Html, "name=\"([^\"]+)\" src=\"/_layouts/images/saveitem.gif\"").Groups[1].Value;
            return page.Post(null, varrValues.Select(v => v.Split('=')).Select(v => Regex.Match(page.Html, "name=\"([^\"]+)\" title=\"" + v[0] + "\"").Groups[1].Value + "=" + v[1])
                .Concat(new[] { strUpdate + ".x=1", strUpdate + ".y=1" }).ToArray());
        }

        /// <summary>A list seed added on SeedSettings.aspx, then a Counter column on it made on the new column page: the list's items page.</summary>
        static Browser CounterColumn(string vstrColumn, string vstrSeed, string vstrPrefix, string vstrWidth)
        {
            // The seed must be saved before the column page can offer it in ddlSeed. Posting btnOK
            // then follows redirects back to the list's items page.
            Update(Click(Seeds(), "btnAddItem"), "Seed Name=" + vstrSeed, "Prefix=" + vstrPrefix, "Width=" + vstrWidth).Post("btnSave");
            return NewColumn().Post("btnOK", "DisplayNameParam=" + vstrColumn, "ddlScope=List", "ddlSeed=" + vstrSeed);
        }

        [Fact]
        public void SeedSettingsRefusesAnEmptySeedNameThenSavesTheSeedAndReturnsToTheColumnPage()
        {
            var page = Update(Click(Seeds(), "btnAddItem"), "Seed Name=");
            Assert.Contains(">Seed name can not be empty.<", page.Html);

            // The same page object now holds the page SeedSettings returned to after saving, which
            // is why its Url is checked next.
            Update(page, "Seed Name=PO", "Prefix=PO-", "Width=3").Post("btnSave");

            Assert.Contains("/_layouts/FldNewEx.aspx?List=" + mstrList + "&FieldTypeParam=TAFieldCounter&DisplayNameParam=No", page.Url);
            // The row should read name, scope, next value 1, prefix and width. The columns are
            // matched in that order.
            Assert.Matches(">PO</td><td[^>]*>List</td><td[^>]*>1</td><td[^>]*>PO-</td><td[^>]*>3<", Seeds().Html);
        }

        [Fact]
        public void EditorControlShowsTheChoicesSeedSettingsPassesBack()
        {
            var page = NewColumn("&UserEditable=true&SelectedScope=Web&SelectedSeed=W1");

            Assert.Contains("<option selected=\"selected\" value=\"Web\">", page.Html);
            Assert.Contains("hdnSeedName\" value=\"W1\"", page.Html);
            Assert.Matches("<input[^>]*chkUserEditable\"[^>]*checked=\"checked\"", page.Html);
            Assert.Contains("<select name=\"ddlSeed\"", page.Html);
        }

        [Fact]
        public void ItemsAddedOnTheItemsPageAreNumberedFromTheColumnsSeedAndFollowItsEditedNextValue()
        {
            // An ampersand in the seed name checks HTML encoding, so the row is later matched as
            // S&amp;O.
            var page = CounterColumn("Order", "S&O", "SO-", "2");
            page.Post("btnAddItem", "txtTitle=first").Post("btnAddItem", "txtTitle=second");
            // Whitespace is stripped before matching. Width 2 pads the first two numbers to SO-01
            // and SO-02.
            Assert.Matches(">first<.*?>SO-01<.*>second<.*?>SO-02<", Regex.Replace(page.Html, "\\s", ""));

            var seeds = Seeds();
            // Takes the edit image whose row contains the S&amp;O cell; the lookahead keeps the
            // match inside a single table row.
            Update(Click(seeds, Regex.Match(seeds.Html, "name=\"([^\"]+)\" src=\"/_layouts/images/edititem.gif\"(?:(?!</tr>).)*>S&amp;O<", RegexOptions.Singleline).Groups[1].Value), "Next Value=10").Post("btnSave");

            page.Get(Host.Site + "/_layouts/15/ListItems.aspx?List=" + mstrList).Post("btnAddItem", "txtTitle=third");
            // The third item takes the edited next value as it stands: 10 gives SO-10.
            Assert.Matches(">third<.*?>SO-10<", Regex.Replace(page.Html, "\\s", ""));
        }

        [Fact]
        public void EditingACounterColumnOnItsEditPageNumbersItsNextItemFromTheNewSeed()
        {
            CounterColumn("Ticket", "TA", "TA-", "1");
            // With a Field in the query, saving returns to that column's edit page rather than to
            // the new column page.
            var page = Update(Click(Seeds("&Field=Ticket"), "btnAddItem"), "Seed Name=TB", "Prefix=TB-", "Width=1").Post("btnSave");
            Assert.Contains("/_layouts/FldEditEx.aspx?List=" + mstrList + "&Field=Ticket&", page.Url);

            // The edit link comes from the items page HTML-encoded, so it is decoded and resolved
            // against the site URL.
            page = page.Get(Host.Site + WebUtility.HtmlDecode(Regex.Match(page.Get(Host.Site + "/_layouts/15/ListItems.aspx?List=" + mstrList).Html, "href=\"([^\"]*FldEditEx.aspx[^\"]*Field=Ticket)\"").Groups[1].Value));
            Assert.Contains("hdnSeedName\" value=\"TA\"", page.Html);
            page.Post("btnOK", "ddlScope=List", "ddlSeed=TB").Post("btnAddItem", "txtTitle=ticket");

            Assert.Matches(">ticket<.*?>TB-1<", Regex.Replace(page.Html, "\\s", ""));
        }

        [Fact]
        public void ServiceAnswersGetCounterAndGetAllFieldInfoWithJson()
        {
            var strField = Regex.Match(CounterColumn("Service", "SV", "SV-", "1").Html, "title=\"([0-9a-f-]+)\">Service<").Groups[1].Value;
            var strService = Host.Site + "/_vti_bin/Landetor.SPF.Fields.Counter/TAFieldCounter.svc/";
            var strList = "\"WebUrl\":\"" + Host.Site + "\",\"ListGuid\":\"" + mstrList + "\"";

            // The request wraps its fields in the operation's parameter name, and the answer is a
            // JSON string, hence the quotes. Width 1 gives SV-1.
            Assert.Equal("\"SV-1\"", new Browser().PostJson(strService + "GetCounter", "{\"vobjCounterRequest\":{" + strList + ",\"FieldGuid\":\"" + strField + "\"}}").Html);
            Assert.Contains("{\"FieldInternalName\":\"Service\",\"UserEditable\":\"False\"}", new Browser().PostJson(strService + "GetAllFieldInfo", "{\"vobjFieldInfoRequest\":{" + strList + "}}").Html);
        }
    }
}

// Stand-in for a farm solution's deployment (Microsoft.SharePoint.Administration.SPWebService): the application
// content is already in place here. Also the Microsoft.SharePoint.Workflow namespace, which the parts only import.
namespace Microsoft.SharePoint.Administration
{
    public partial class SPWebService
    {
        /// <summary>
        /// Does nothing, unlike SharePoint, which copies the application content to this server.
        /// </summary>
        public void ApplyApplicationContentToLocalServer() { }
    }
}

namespace Microsoft.SharePoint.Workflow
{
    internal static class NamespaceOnly { }
}

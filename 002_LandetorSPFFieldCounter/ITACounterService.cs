
/*
 * Defines the seed scope values and the JSON web service contract for counter operations. SPScope
 * numbers the levels from List to WebApplication, with Invalid as 0, the default of an unset
 * value; the string parser in TAFieldCounterUtility accepts only List, Web and SiteCollection. The
 * contract exposes four POST operations at URIs named after the methods. Each takes one wrapped
 * JSON request object and returns JSON.
 */
using System.Web;
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Landetor.SPF.Fields.Counter
{
    /// <summary>
    /// Defines the scope of a seed.
    /// </summary>
    public enum SPScope
    {
        /// <summary>
        /// Indicates invalid scope of seed key.
        /// </summary>
        Invalid = 0,

        /// <summary>
        /// Indicates list scope.
        /// </summary>
        List = 1,

        /// <summary>
        /// Indicates web scope.
        /// </summary>
        Web = 2,

        /// <summary>
        /// Indicates site collection scope.
        /// </summary>
        SiteCollection = 3,

        /// <summary>
        /// Indicates web application scope.
        /// </summary>
        WebApplication = 4
    }

    /// <summary>
    /// Because requests are wrapped, a body must name the parameter, as in {"vobjCounterRequest":
    /// {...}}. Renaming a parameter therefore changes what clients must send.
    /// </summary>
    [ServiceContract]
    public interface ITACounterService
    {

        #region Methods

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "GetCounter", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string GetCounter(CounterRequest vobjCounterRequest);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "GetReadOnly", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string GetReadOnly(CounterRequest vobjCounterRequest);

        /// <summary>
        /// The scope in the request is meant to be one of the three names the utility parser
        /// accepts.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "GetSeedsForScope", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        SeedNameResponse[] GetSeedsForScope(SeedNamesRequest vobjSeedNamesRequest);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "GetAllFieldInfo", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        FieldInfoResponse[] GetAllFieldInfo(FieldInfoRequest vobjFieldInfoRequest);

        #endregion Methods
    }
}

namespace Landetor.SPF.LicenseManager.WSProductActivationService {
    using System.Xml.Serialization;
    using System.Web.Services.Protocols;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1586.0")]
    public delegate void CreateSubscriptionActivationOrTrialExtensionStringCompletedEventHandler(object sender, CreateSubscriptionActivationOrTrialExtensionStringCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1586.0")]
    public delegate void GetProductLicenseCompletedEventHandler(object sender, GetProductLicenseCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1586.0")]
    public delegate void CreateProductLicenseOrTrialExtensionStringCompletedEventHandler(object sender, CreateProductLicenseOrTrialExtensionStringCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1586.0")]
    public delegate void TestConnectionCompletedEventHandler(object sender, TestConnectionCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1586.0")]
    public delegate void GetProductBundleMembersCompletedEventHandler(object sender, GetProductBundleMembersCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1586.0")]
    public delegate void IsProductBundleMemberCompletedEventHandler(object sender, IsProductBundleMemberCompletedEventArgs e);
}

using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace MacroTube.MacroTubeWebService {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.4927")]
    public delegate void GetProviderSummaryListCompletedEventHandler(object sender, GetProviderSummaryListCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.4927")]
    public delegate void GetProviderListCompletedEventHandler(object sender, GetProviderListCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.4927")]
    public delegate void GetApplicationVersionCompletedEventHandler(object sender, GetApplicationVersionCompletedEventArgs e);
}

/*
 * Client proxy for the update SOAP service, taking its address from the appSettings entry keyed by
 * the full class name. Each method calls the SOAP operation of the same name with no arguments
 * through the inherited Invoke, which builds the request, posts it over HTTP, waits for the reply
 * and returns the deserialized results. The method then casts the first result to a string or a
 * DataSet. Every call blocks the calling thread until the reply arrives or the request fails.
 */
namespace OMS_AutoUpdate.iTEC21OMS_AutoUpdate {
    
    
    /// <remarks>
    /// 업데이트 웹 서비스(AutoUpdate.asmx)의 클라이언트 프록시. 주소는 App.config 의 appSettings 에서 읽는다.
    /// </remarks>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="AutoUpdateSoap", Namespace="http://tempuri.org/")]
    public partial class AutoUpdate : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public AutoUpdate() {
            // A missing appSettings key gives null here, which leaves the proxy with no address.
            // The tests rely on this entry: they rewrite it in the copied config file to point the
            // program at a service that stays silent, is closed, or sends files slowly.
            this.Url = System.Configuration.ConfigurationManager.AppSettings["OMS_AutoUpdate.iTEC21OMS_AutoUpdate.AutoUpdate"];
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetUpdatePath", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetUpdatePath() {
            // The name passed to Invoke must match this method, because the SoapDocumentMethod
            // attribute is looked up through it. The empty array is the operation's argument list.
            object[] results = this.Invoke("GetUpdatePath", new object[0]);
            // results[0] holds the return value. A null reply stays null through the cast to
            // string.
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetOMS_VersionFile", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetOMS_VersionFile() {
            // This works the same way as the call above and returns a single string.
            object[] results = this.Invoke("GetOMS_VersionFile", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetOMS_appName", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetOMS_appName() {
            object[] results = this.Invoke("GetOMS_appName", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetOMSAutoSelfUpdate_appName", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetOMSAutoSelfUpdate_appName() {
            object[] results = this.Invoke("GetOMSAutoSelfUpdate_appName", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetUpdateNoticeShow_appName", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetUpdateNoticeShow_appName() {
            object[] results = this.Invoke("GetUpdateNoticeShow_appName", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetVersionScaning", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet GetVersionScaning() {
            // The reply is deserialized as a whole DataSet, so its tables and rows reach the
            // caller as the service built them.
            object[] results = this.Invoke("GetVersionScaning", new object[0]);
            // The cast throws if the reply is anything other than a DataSet or null.
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetVersionAutoSelfUpdateScaning", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet GetVersionAutoSelfUpdateScaning() {
            // This follows the same pattern and yields a DataSet.
            object[] results = this.Invoke("GetVersionAutoSelfUpdateScaning", new object[0]);
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetVersionAutoUpdateScaning", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet GetVersionAutoUpdateScaning() {
            // This follows the same pattern and yields a DataSet.
            object[] results = this.Invoke("GetVersionAutoUpdateScaning", new object[0]);
            return ((System.Data.DataSet)(results[0]));
        }
    }
}

// Web service proxy for the server's docs.asmx, in the shape a web reference generates; callers set Url.
namespace SolveRel.Client.Framework.Initiator.WSDGDocs {
    
    [System.Web.Services.WebServiceBindingAttribute(Name="DocsSoap", Namespace="http://tempuri.org/")]
    public partial class Docs : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// The SOAP action and namespaces must match the service's binding. In a wrapped
        /// document-literal request, each argument becomes an element named after its parameter.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/OpenDocument", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet OpenDocument(string token, string documentName, string[] parameterNames, object[] parameterValues, bool readOnly) {
            // Invoke takes the method name and the arguments in the order of the signature, so
            // this array must keep that order.
            object[] results = this.Invoke("OpenDocument", new object[] {
                        token,
                        documentName,
                        parameterNames,
                        parameterValues,
                        readOnly});
            // The response carries one result, the DataSet. A SOAP fault is raised by Invoke as an
            // exception, so it never reaches this line.
            return ((System.Data.DataSet)(results[0]));
        }
    }
}

/*
 * Defines the WCF REST contract: GET routes for a root page, a WSDL, method reference pages and
 * images, plus one POST route taking a SOAP body. Every operation answers with a raw stream rather
 * than a serialized object.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Security;
namespace QuaveTix
{
	[ServiceContract]
	public interface IZalnoroRestWcf
	{
		[OperationContract]
		[WebGet(UriTemplate = "/")]
		System.IO.Stream WebGet();
		/// <summary>
		/// Each query value binds by name to the matching parameter, so sh must parse as an int.
		/// </summary>
		[OperationContract]
		[WebGet(UriTemplate = "/WSDL.ASPX?un={userName}&cp={companyName}&pw={password}&svc={service}&svr={server}&sh={showHidden}&at={authenticationType}")]
		System.IO.Stream WebGetWsdl(string userName, string companyName, string password, string service, string server, int showHidden, string authenticationType);
		/// <summary>
		/// The POST body reaches the operation unparsed, as a stream.
		/// </summary>
		[OperationContract]
		[WebInvoke(UriTemplate = "/SOAP.ASPX", Method = "POST")]
		System.IO.Stream WebPostSoap(System.IO.Stream input);
		[OperationContract]
		[WebGet(UriTemplate = "/Documentation/MethodReference.ASPX?un={userName}&cp={companyName}&pw={password}&svc={service}&svr={server}&sh={showHidden}&at={authenticationType}&mrt={methodRefType}")]
		System.IO.Stream WebGetMethodReference(string userName, string companyName, string password, string service, string server, int showHidden, string authenticationType, string methodRefType);
		[OperationContract]
		[WebGet(UriTemplate = "/images/{imageFile}")]
		System.IO.Stream WebGetImage(string imageFile);
	}
}

/*
 * Implements the REST endpoints the local host serves, each turning one HTTP call into a Stream.
 * The credential-based GETs and the SOAP POST hand their work to the shared RequestManager. They
 * turn any exception into a stream from GenerateSoapFaultStream and set status 500 whenever the
 * call failed. The other GETs return an embedded default page or a file from the images folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Xml.XPath;

namespace QuaveTix
{
  /// <summary>
  /// PerCall creates a new instance for every request, so fields such as _stream never carry data
  /// between calls.
  /// </summary>
  [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Single, InstanceContextMode = InstanceContextMode.PerCall)]
  public class ZalnoroRestWcf : IZalnoroRestWcf
  {
    private string _getContentType = "text/html; charset=utf-8";
    private string _postContentType = "text/xml; charset=utf-8";
    private Stream _stream;

    public Stream WebGetWsdl(string userName, string companyName, string password, string service, string server, int showHidden, string authenticationType)
    {
      // The plain password is wrapped in a SecureString through NetworkCredential before it is
      // placed in Credentials.
      SecureString securePassword = new NetworkCredential("", password).SecurePassword;

      Stream returnStreamValue = null;
      // isError starts true, so if RequestWsdl throws before setting it, the response still gets
      // status 500 with the fault body.
      bool isError = true;

      try
      {
        Credentials credentials = new Credentials(userName, companyName, securePassword, service, server, showHidden, authenticationType);
        ZalnoroDesktopWebService.RequestManager.RequestWsdl(credentials, out returnStreamValue, out isError);
      }
      catch (Exception exception)
      {
        returnStreamValue = ZalnoroDesktopWebService.RequestManager.GenerateSoapFaultStream(exception.Message);
      }

      WebOperationContext.Current.OutgoingResponse.ContentType = _postContentType;
      if (isError)
      {
        WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.InternalServerError;
      }

      return returnStreamValue;
    }

    public Stream WebGet()
    {
      WebOperationContext.Current.OutgoingResponse.ContentType = _getContentType;

      try
      {
        // Returns null, with the text/html content type already set, when the Default resource is
        // missing or is not a string.
        string localMapContentValue = (string)Resources.ResourceManager.GetObject("Default");
        _stream = ZalnoroDesktopWebService.GenerateStreamResponse(localMapContentValue);
      }
      catch (Exception)
      {
        // Simply exit without returning anything
      }
      return _stream;
    }

    public Stream WebPostSoap(Stream input)
    {
      Stream stream = null;
      bool isError = true;
      try
      {
        ZalnoroDesktopWebService.RequestManager.RequestSoap(input, out stream, out isError);
      }
      catch (Exception exception)
      {
        stream = ZalnoroDesktopWebService.RequestManager.GenerateSoapFaultStream(exception.Message);
      }

      WebOperationContext.Current.OutgoingResponse.ContentType = _postContentType;
      if (isError)
      {
        WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.InternalServerError;
      }

      return stream;
    }

    public Stream WebGetMethodReference(string userName, string companyName, string password, string service, string server
      , int showHidden, string authenticationType, string methodRefType)
    {
      SecureString securePassword = new NetworkCredential("", password).SecurePassword;

      Stream returnStreamValue = null;
      bool isError = true;

      try
      {
        Credentials credentials = new Credentials(userName, companyName, securePassword, service, server, showHidden, authenticationType);
        ZalnoroDesktopWebService.RequestManager.RequestMethodReference(credentials, out returnStreamValue, out isError, methodRefType);
      }
      catch (Exception exception)
      {
        returnStreamValue = ZalnoroDesktopWebService.RequestManager.GenerateSoapFaultStream(exception.Message);
      }

      // Unlike the WSDL call, the method reference is returned as text/html.
      WebOperationContext.Current.OutgoingResponse.ContentType = _getContentType;
      if (isError)
      {
        WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.InternalServerError;
      }

      return returnStreamValue;
    }

    public Stream WebGetImage(string imageFile)
    {
      FileStream stream = null;
      try
      {
        // The images folder resolves against the process's current directory.
        string imagesFolder = Path.GetFullPath("images");
        string imagesRoot = imagesFolder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? imagesFolder : imagesFolder + Path.DirectorySeparatorChar;
        // GetFullPath collapses .. segments, and a rooted imageFile makes Combine ignore the
        // folder. The prefix check with a trailing separator then accepts only files inside
        // images, so ../x.png or a sibling images2 folder yields null.
        string imagePath = Path.GetFullPath(Path.Combine(imagesFolder, imageFile));
        if (imagePath.StartsWith(imagesRoot, StringComparison.OrdinalIgnoreCase))
        {
          // A missing file or any other IO failure is swallowed and also returns null.
          stream = new FileStream(imagePath, FileMode.Open, FileAccess.Read);
        }
      }
      catch (Exception)
      {
      }

      return stream;
    }
  }
}

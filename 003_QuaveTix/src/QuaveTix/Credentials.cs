/*
 * Bundles the login details that a web call passes in, with the password held as a SecureString,
 * so RequestManager gets them as one object; the constructor only copies its arguments into
 * settable properties.
 */
namespace QuaveTix
{
  public class Credentials
  {
    public Credentials(string userName, string companyName, System.Security.SecureString securePassword, string service, string server, int showHidden, string authenticationType)
    {
      UserName = userName;
      CompanyName = companyName;
      SecurePassword = securePassword;
      Service = service;
      Server = server;
      ShowHidden = showHidden;
      AuthenticationType = authenticationType;
    }

    public string UserName { get; set; }
    public string CompanyName { get; set; }
    public System.Security.SecureString SecurePassword { get; set; }
    public string Service { get; set; }
    public string Server { get; set; }
    public int ShowHidden { get; set; }
    public string AuthenticationType { get; set; }
  }
}

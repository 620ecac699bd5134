using System;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using Zalnoro.WebServicesLib.Properties;

namespace Zalnoro.WebServicesLib
{
    public class MethodReference
    {
        /// <summary>
        /// Static method to get a xml document from a xsl file and xml string
        /// </summary>
        /// <param name="strMethodRefType">Either "JAVA", "C#" or whatever</param>
        /// <param name="strMethodRefXML">Method reference file</param>
        /// <param name="strServerName">OpenAPI Server name</param>
        /// <param name="bShowHidden">True - show methods that are not normally visible</param>
        public static string ConvertMethodReferenceToHTML(string strMethodRefType, string strMethodRefXML, string strServerName, bool bShowHidden)
        {
            // The stylesheet is embedded in the assembly resources and compiled again on every
            // call.
            string xsltXML = Resources.MethodReferenceXSL;
            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings {ConformanceLevel = ConformanceLevel.Document};

            XmlReader xslReader = XmlReader.Create(new StringReader(xsltXML), xmlReaderSettings, new XmlParserContext(null, null, null, XmlSpace.None));
            XslCompiledTransform myXslTrans = new XslCompiledTransform();
            myXslTrans.Load(xslReader);
            StringWriter results = new StringWriter();
            XmlWriter myWriter = XmlWriter.Create(results);

                // Pass the style sheet parameters
            XsltArgumentList xsltArgumentList = new XsltArgumentList();
            xsltArgumentList.AddParam("MethodReferenceType", "", strMethodRefType);
            // The server name reaches the stylesheet in upper case, and a null name throws here
            // before any transform runs.
            xsltArgumentList.AddParam("ServerName", "", strServerName.ToUpper());
            // The flag is passed as a boolean rather than a string, so the stylesheet sees a true
            // XPath boolean.
            xsltArgumentList.AddParam("ShowHidden", "", bShowHidden);
            // Results are read from the StringWriter without flushing or disposing myWriter, so
            // any output still buffered in the XmlWriter does not reach the returned string.
            myXslTrans.Transform(XmlReader.Create(new StringReader(strMethodRefXML)), xsltArgumentList, myWriter);

            return results.ToString();
        }
    }
}

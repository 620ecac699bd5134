/*
 * Checks that MethodReference.ConvertMethodReferenceToHTML turns a method reference XML document
 * into a complete HTML page. The page carries the server name upper-cased in its title and one
 * table row per parameter and per column, and methods marked Hidden are left out unless the last
 * argument is true.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Zalnoro.WebServicesLib;

namespace Enterprise.Tests {
    [TestClass]
    public class MethodReferenceTests {
        const string Document = "<MethodReference>" +
            "<Method Name='VisibleGet'><Description>Shown</Description><Parameter Name='Security' Type='String'/><Column Name='Last' Type='Double'/></Method>" +
            "<Method Name='HiddenGet' Hidden='true'><Description>Internal</Description></Method>" +
            "</MethodReference>";

        [TestMethod]
        public void ConvertsVisibleMethodsAndHiddenOnlyWhenAsked() {
            string html = MethodReference.ConvertMethodReferenceToHTML("C#", Document, "local", false);
            StringAssert.Contains(html, "LOCAL Method Reference (C#)");
            StringAssert.Contains(html, "VisibleGet");
            StringAssert.Contains(html, "<td>Security</td><td>String</td>");
            StringAssert.Contains(html, "<td>Last</td><td>Double</td>");
            // With the last argument false, HiddenGet (marked Hidden='true') is dropped entirely,
            // so its name appears nowhere in the page.
            Assert.IsFalse(html.Contains("HiddenGet"));
            StringAssert.Contains(html, "</html>");

            StringAssert.Contains(MethodReference.ConvertMethodReferenceToHTML("C#", Document, "local", true), "HiddenGet");
        }

        [TestMethod]
        public void NullServerNameThrows() {
            // A null server name is not checked up front; the conversion fails with
            // NullReferenceException.
            Assert.ThrowsException<NullReferenceException>(() => MethodReference.ConvertMethodReferenceToHTML("C#", Document, null, false));
        }
    }
}

/*
 * Loads the built WPF.dll and reads the names in its WPF.g.resources resource. It then checks that
 * every .xaml file under the 002_WPF source folder has a matching .baml entry, and lists any that
 * lack one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Enterprise.Tests {
    /// <summary>002's compiled pages, read from the built WPF.dll without running WPF.</summary>
    [TestClass]
    public class WpfPagesTests {
        [TestMethod]
        public void EveryPageStandsUnderTheNameItsCodeLoads() {
            // InitializeComponent and the code's pack URIs name each page by its path under src.
            Assembly wpf = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WPF.dll"));
            HashSet<string> names = new HashSet<string>();
            using (Stream stream = wpf.GetManifestResourceStream("WPF.g.resources"))
            using (ResourceReader reader = new ResourceReader(stream))
                foreach (DictionaryEntry entry in reader)
                    names.Add((string)entry.Key);

            DirectoryInfo root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test output folder to the first ancestor that contains 002_WPF.
            while (!Directory.Exists(Path.Combine(root.FullName, "002_WPF")))
                root = root.Parent;
            string src = Path.Combine(root.FullName, "002_WPF", "src") + Path.DirectorySeparatorChar;
            // Resource keys are relative, lower-case and slash-separated with a .baml extension,
            // so a file at Pages\Main.xaml under src is looked up as pages/main.baml.
            List<string> missing = Directory.GetFiles(src, "*.xaml", SearchOption.AllDirectories)
                .Select(f => Path.ChangeExtension(f.Substring(src.Length), ".baml").Replace('\\', '/').ToLowerInvariant())
                .Where(name => !names.Contains(name)).ToList();
            // The failure message lists the missing names, so it shows which pages have no
            // compiled resource.
            Assert.AreEqual(0, missing.Count, string.Join(", ", missing));
        }
    }
}

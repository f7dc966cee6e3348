/*
 * Runs the CompressTemplates program on throwaway profile and template folders in the temp
 * directory and checks the result on disk. Run points the ProfileDir and TemplateDir registry
 * values at the test's own root, then calls the program's entry point with console output
 * captured. The first test expects listed templates kept in flat folders and unlisted ones moved
 * under a folder prefixed with _, per profile; the second covers the -dbcp switch.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace DbCapture.Tests
{
    /// <summary>
    /// Tests in the Registry collection run one at a time, since they write the same HKLM values.
    /// </summary>
    [Collection("Registry")]
    public class CompressTemplatesTests
    {
        const string Key = @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default";

        // Runs CompressTemplates' Main as the program does, on profile and template folders under root.
        static string Run(string root, params string[] args)
        {
            Registry.SetValue(Key, "ProfileDir", Path.Combine(root, "profiles"));
            Registry.SetValue(Key, "TemplateDir", Path.Combine(root, "tpl"));
            var output = new StringWriter();
            var saved = Console.Out;
            Console.SetOut(output);
            // Main takes a single string[], so args is wrapped in an object[]; the finally
            // restores the console even when Main throws.
            try { typeof(CompressTemplates.TemplateRef).Assembly.EntryPoint.Invoke(null, new object[] { args }); }
            finally { Console.SetOut(saved); }
            return output.ToString();
        }

        static void Write(string root, string path, string text)
        {
            string file = Path.Combine(root, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        static string MakeProfile()
        {
            string root = Path.Combine(Path.GetTempPath(), "ct" + Guid.NewGuid().ToString("N"));
            Write(root, "profiles/Invoices.dbcp", "TEMPLATEDIR:" + Path.Combine(root, "tpl/INV") + "\nFIELDS\n");
            // The list names templates 300 and 4096: 300 already sits at 100/300, the file holding
            // 4096's text sits under the nested folders 100/10/00, and 999 is not listed at all.
            Write(root, "tpl/INV/TemplateIDS.lst", "ver2.100\n\"A\",\"256\",\"300\"\n\"A\",\"256\",\"4096\"\n");
            Write(root, "tpl/INV/100/300/300.000", "ver0.946\n300\n");
            Write(root, "tpl/INV/100/300/TemplateIDS.LST", "ver2.100\n\"B\",\"16\",\"255\"\n");
            Write(root, "tpl/INV/100/300/FF/FF.000", "ver0.946\n255\n");
            Write(root, "tpl/INV/100/10/00/1000.000", "ver0.946\n4096\n");
            Write(root, "tpl/INV/100/999/999.000", "ver0.946\n999\n");
            return root;
        }

        [Fact]
        public void CompressKeepsListedTemplatesFlatAndMovesTheOldTreeAside()
        {
            string root = MakeProfile();
            string inv = Path.Combine(root, "tpl/INV");
            // Orders lists 999 but not 300, the reverse of Invoices, so the two profiles must be
            // handled apart.
            Write(root, "profiles/Orders.dbcp", "TEMPLATEDIR:" + Path.Combine(root, "tpl/ORD") + "\nFIELDS\n");
            Write(root, "tpl/ORD/TemplateIDS.lst", "ver2.100\n\"A\",\"256\",\"999\"\n");
            Write(root, "tpl/ORD/100/300/300.000", "ver0.946\n300\n");
            Write(root, "tpl/ORD/100/999/999.000", "ver0.946\n999\n");

            string output = Run(root);

            Assert.Contains("Processing profile Invoices", output);
            Assert.True(File.Exists(Path.Combine(inv, "100/300/300.000")));
            Assert.True(File.Exists(Path.Combine(inv, "100/300/TemplateIDS.LST")));
            Assert.True(File.Exists(Path.Combine(inv, "100/300/FF/FF.000")));
            // The template found under 100/10/00/1000.000 is expected flat at 100/4096/4096.000
            // with its text unchanged.
            Assert.Equal("ver0.946\n4096\n", File.ReadAllText(Path.Combine(inv, "100/4096/4096.000")));
            Assert.False(Directory.Exists(Path.Combine(inv, "100/999")));
            Assert.True(File.Exists(Path.Combine(inv, "_100/999/999.000")));
            // Each profile keeps only the templates of its own list.
            Assert.True(File.Exists(Path.Combine(root, "tpl/ORD/100/999/999.000")));
            Assert.False(Directory.Exists(Path.Combine(root, "tpl/ORD/100/300")));
        }

        [Fact]
        public void DbcpSwitchRunsOneProfileAndRefusesAnUnknownOne()
        {
            string root = MakeProfile();

            // The root holds no Orders profile, so the run reports an error and moves nothing; the
            // lower-case "invoices" still finds Invoices.
            Assert.Contains("Profile does not exist", Run(root, "-dbcp", "Orders"));
            Assert.False(Directory.Exists(Path.Combine(root, "tpl/INV/_100")));

            Assert.Contains("Processing profile Invoices", Run(root, "-dbcp", "invoices"));
            Assert.True(Directory.Exists(Path.Combine(root, "tpl/INV/_100")));
        }
    }
}

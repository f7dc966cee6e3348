using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using DbCapExport;
using Xunit;

/// <summary>
/// DbCapExport (006): the export window's jobs through frmDocumentList's own code. Messages come
/// from the language assembly built beside the program, as MessageFactory loads it there.
/// </summary>
public class DbCapExportTests
{
    private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
    private const string PageList = "\"header\"\npg1.tif,0,,\n";

    static DbCapExportTests()
    {
        string dll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "DbCapExport", "en-GB", "DbCapExport.Language.resources.dll");
        typeof(ZALBEREN.Globalization.MessageFactory).GetField("resourceManager", Any).SetValue(null,
            new ResourceManager("DbCapExport.Language.Messages.en-GB", Assembly.LoadFile(Path.GetFullPath(dll))));
    }

    private static object Call(object form, string name, params object[] args)
    {
        MethodInfo method = typeof(frmDocumentList).GetMethods(Any).First(m => m.Name == name && m.GetParameters().Length == args.Length);
        return method.Invoke(form, args);
    }

    private static string Files(string root, params string[] nameAndText)
    {
        for (int i = 0; i < nameAndText.Length; i += 2)
        {
            string path = Path.Combine(root, nameAndText[i]);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, nameAndText[i + 1]);
        }
        return root;
    }

    private static string NewDir()
    {
        return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dbcapexport" + Guid.NewGuid().ToString("N"))).FullName;
    }

    [Fact]
    public void BatchesListTheDocumentsWithAReadableServerFile()
    {
        string root = Files(NewDir(),
            "b1/doc1.dl", PageList, "b1/doc1.sl", "127.0.0.1\n31450\n", "b1/doc1.tag", "Invoices\nInvoiceNo:42\nNote:a:b\nno colon\n:unnamed\n",
            "b1/doc2.dl", PageList, "b1/doc2.sl", "srv2\n31451\n", "b1/doc2.pl", "scan1\nprof1\n", "b1/pg1.tif", "page",
            "b2/doc3.dl", PageList, "b2/doc3.sl", "127.0.0.1\n31450\n",
            "bad/doc4.dl", PageList,
            "bad/doc5.dl", PageList, "bad/doc5.sl", "srv\nport\n");
        Directory.CreateDirectory(Path.Combine(root, "empty"));
        using (frmDocumentList form = new frmDocumentList(new string[0]))
        {
            typeof(frmDocumentList).GetField("m_exportdir", Any).SetValue(form, root + @"\");
            Call(form, "LoadAvailableBatches");

            List<Batch> batches = ((List<Batch>)typeof(frmDocumentList).GetField("m_batches", Any).GetValue(form)).OrderBy(b => b.Name).ToList();
            Assert.Equal(new[] { "b1", "b2" }, batches.Select(b => b.Name));
            Document[] docs = batches[0].Documents.OrderBy(d => d.Name).ToArray();
            Assert.Equal(new[] { "doc1", "doc2" }, docs.Select(d => d.Name));
            // No .pl: the "dbcapture" profile, scanned under the tag set's name; tags split at the first colon.
            Assert.Equal(new object[] { "127.0.0.1", 31450, "dbcapture", "Invoices" }, new object[] { docs[0].ServerName, docs[0].Port, docs[0].DbcProfile, docs[0].ScanProfile });
            Assert.Equal(new[] { "InvoiceNo=42", "Note=a:b" }, docs[0].Tags.Tags.Select(t => t.Name + "=" + t.Value));
            Assert.Equal(new object[] { "srv2", 31451, "prof1", "scan1" }, new object[] { docs[1].ServerName, docs[1].Port, docs[1].DbcProfile, docs[1].ScanProfile });

            // A document whose .sl is missing or holds no port number is left out, with the reason.
            object[] args = { "doc5", Path.Combine(root, "bad"), new Document(), "" };
            Assert.False((bool)Call(form, "LoadDocument", args));
            Assert.EndsWith("doc5.sl\r\nInvalid server port.", (string)args[3]);
            args = new object[] { "doc4", Path.Combine(root, "bad"), new Document(), "" };
            Assert.False((bool)Call(form, "LoadDocument", args));
            Assert.Contains("Cannot obtain the server location", (string)args[3]);
        }
        Directory.Delete(root, true);
    }
}

// Test helper for ZalberenTests: runs the job named by the first argument and prints what it gives.
using System;
using System.Globalization;
using System.Windows.Forms;
using ZALBEREN.Globalization;
using ZALBEREN.Infrastructure.Common.Exceptions;
using ZALBEREN.Infrastructure.Common.Factory;
using ZALBEREN.Infrastructure.Common.Logging;

/// <summary>
/// Factory reached through CompositeFactory's configuration: builds a Uri for names starting with
/// http and returns null otherwise, which the factory job prints as True.
/// </summary>
public class UriFactory : IFactory
{
    public object Create(string name) { return name.StartsWith("http") ? new Uri(name) : null; }
}

static class Program
{
    /// <summary>
    /// Localization must be set and both factories' resources loaded before any lookup; the first
    /// argument picks the job, and args[1] feeds the exception and log jobs.
    /// </summary>
    static void Main(string[] args)
    {
        // DbCapExport's start.
        UIFactory.SetLocalization();
        UIFactory.Instance.InitializeResource();
        MessageFactory.Instance.InitializeResource();
        switch (args[0])
        {
            case "messages":
                Console.WriteLine(MessageFactory.GetString("Cancel"));
                MessageFactory.Instance.ApplyCulture(new CultureInfo("fr-FR"));
                Console.WriteLine(MessageFactory.GetString("Cancel"));
                break;
            case "missing":
                // Prints the plain lookup of a missing key inside brackets, then the lookup with a
                // default.
                Console.WriteLine("[" + MessageFactory.GetString("NoSuchKey") + "]" + MessageFactory.GetString("NoSuchKey", "default"));
                break;
            case "form":
                Form form = new Form { Name = "frmDocumentList", Text = "designer" };
                form.Controls.Add(new Label { Name = "lblNoKey", Text = "designer" });
                // AddForm registers the form so ApplyCulture later rewrites its text; the label's
                // name has no resource, so it keeps its designer text.
                UIFactory.Instance.AddForm(form);
                Console.WriteLine(form.Text);
                UIFactory.Instance.ApplyCulture(new CultureInfo("fr-FR"));
                Console.WriteLine(form.Text + "|" + form.Controls[0].Text + "|" + Infragistics.Win.UltraWinGrid.Resources.Customizer.GetCustomizedString("RowFilterLogicalOperator_And"));
                break;
            case "exception":
                // Prints the value ProcessException returns for an exception with an inner one
                // under the presentation policy.
                Console.WriteLine(ExceptionHelper.ProcessException(new ApplicationException(args[1], new InvalidOperationException("inner")), PolicyName.Presentation));
                break;
            case "log":
                LoggingHelper.WriteError(args[1]);
                break;
            case "factory":
                CompositeFactory composite = new CompositeFactory();
                // The composite is filled from the configured factories before Create is called.
                FactoryHelper.InitializeCompositeFactory(composite);
                Console.WriteLine(composite.Create("http://127.0.0.1/") + "|" + (composite.Create("other") == null));
                break;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace ZALBEREN.Globalization
{
    /// <summary>
    ///  This class is a Singleton
    ///  It applies the language resources that MessageFactory reads to the texts of the forms
    ///  added to it: "&lt;form name&gt;" holds a form's caption, "&lt;form name&gt;.&lt;control name&gt;"
    ///  a control's text. A key the resources lack leaves the designer's text.
    /// </summary>
    public class UIFactory
    {
        private static UIFactory instance = null;
        private readonly List<Form> forms = new List<Form>();

        public static UIFactory Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new UIFactory();
                }

                return instance;
            }
        }

        /// <summary>
        /// Turns localization on and, when no language assembly exists for the current UI culture,
        /// falls back to en-GB as ApplyCulture does.
        /// </summary>
        public static void SetLocalization()
        {
            if (!MessageFactory.IsLanguageExisted(Thread.CurrentThread.CurrentUICulture.Name))
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-GB");
            }
            MessageFactory.Instance.EnableUIMessage = true;
        }

        public void InitializeResource()
        {
            MessageFactory.Instance.InitializeResource();
        }

        public void AddForm(Form form)
        {
            forms.Add(form);
            form.Disposed += delegate { forms.Remove(form); };
            ApplyTexts(form);
        }

        public void ApplyCulture(CultureInfo ci)
        {
            // Sets the thread culture, loads its resources and the Infragistics captions.
            MessageFactory.Instance.ApplyCulture(ci);
            foreach (Form form in forms)
            {
                ApplyTexts(form);
            }
        }

        private void ApplyTexts(Form form)
        {
            if (!MessageFactory.Instance.EnableUIMessage)
            {
                return;
            }
            ApplyText(form, form.Name);
            ApplyTexts(form.Controls, form.Name + ".");
        }

        private void ApplyTexts(Control.ControlCollection controls, string prefix)
        {
            foreach (Control c in controls)
            {
                ApplyText(c, prefix + c.Name);
                ApplyTexts(c.Controls, prefix);
            }
        }

        private static void ApplyText(Control c, string key)
        {
            string text = MessageFactory.GetString(key, null);
            if (text != null)
            {
                c.Text = text;
            }
        }
    }
}

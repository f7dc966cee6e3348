// Stands in for SkinSoft VisualStyler, the forms skinning engine: it takes a licence object and a
// skin file and applies no skin, so every form keeps the default look.
using System;
using System.ComponentModel;

namespace SkinSoft.VisualStyler
{
    [Flags]
    public enum TargetControls { Form = 1, Dialogs = 2, AllForms = 3 }

    public class VisualStyler : Component
    {
        public Licensing.VisualStylerLicense License { get; set; }
        public TargetControls TargetControls { get; set; }

        /// <summary>Loads a skin file (.vssf): no skin is applied here.</summary>
        public void LoadVisualStyle(string fileName)
        {
        }
    }
}

namespace SkinSoft.VisualStyler.Licensing
{
    public class VisualStylerLicense
    {
    }
}

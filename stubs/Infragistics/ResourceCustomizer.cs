// Stands in for the Infragistics Win controls (Infragistics.Shared.ResourceCustomizer): keeps the
// strings an application puts in place of a control's built-in captions.
using System.Collections.Generic;

namespace Infragistics.Shared
{
    public class ResourceCustomizer
    {
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public void SetCustomizedString(string name, string value)
        {
            strings[name] = value;
        }

        /// <summary>The customized string, or null when the built-in caption is kept.</summary>
        public string GetCustomizedString(string name)
        {
            string value;
            return strings.TryGetValue(name, out value) ? value : null;
        }
    }
}

// Stands in for the Infragistics Win controls: the grid's and the toolbars' resource customizers.
namespace Infragistics.Win.UltraWinGrid
{
    public static class Resources
    {
        public static Infragistics.Shared.ResourceCustomizer Customizer { get; } = new Infragistics.Shared.ResourceCustomizer();
    }
}

namespace Infragistics.Win.UltraWinToolbars
{
    public static class Resources
    {
        public static Infragistics.Shared.ResourceCustomizer Customizer { get; } = new Infragistics.Shared.ResourceCustomizer();
    }
}

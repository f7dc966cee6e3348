/*
 * Holds Name and DisplayName, which are private because no access modifier is given.
 */
namespace DbCaptureLib
{
    class IProfile
    {
        string Name { get; set; }
        string DisplayName { get; set; }
    }

}

/*
 * Adds no members to the framework's string collection.
 */
namespace Autodesk.Gis.Common
{
    public class StringCollection : System.Collections.Specialized.StringCollection
    {
    }
}

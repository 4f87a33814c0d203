/*
 * Holds a product name, version string and hash as public fields.
 */
namespace Recap.Models
{
    public class AppUpdate
    {
        public string Product;
        public string Version;
        public string Hash;
    }
}

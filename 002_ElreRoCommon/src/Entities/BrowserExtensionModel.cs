/*
 * Plain pair of a browser extension's id and name.
 */
using ElreRo.Common.Enums;

namespace ElreRo.Common.Entities
{
    public class BrowserExtensionModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}

/*
 * Carries one value: the process id of the GUI process.
 */
namespace ElreRo.Common.Entities
{
    public class GuiInfo
    {
        public int GuiProcessId { get; set; }
    }
}

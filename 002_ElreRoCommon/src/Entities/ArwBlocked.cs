/*
 * Plain pair of an application path and a file path.
 */
namespace ElreRo.Common.Entities
{
    public class ArwBlocked
    {
        public string AppPath { get; set; }
        public string FilePath { get; set; }
	}
}

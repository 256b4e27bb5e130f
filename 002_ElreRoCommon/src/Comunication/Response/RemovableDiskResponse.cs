/*
 * Pairs a disk path with the action reported for that disk.
 */
using ElreRo.Common.Comunication.Enums;

namespace ElreRo.Common.Comunication.Response
{
    public class RemovableDiskResponse
    {
        public string DiskPath { get; set; }
        public RemovableDiskAction Action { get; set; }
    }
}

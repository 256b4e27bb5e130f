/*
 * Lists threat items to act on. Threats starts empty, and UserName defaults to the name of the
 * Windows identity running the process when the object is built.
 */
using ElreRo.Common.Entities;
using System.Collections.Generic;
using System.Security.Principal;

namespace ElreRo.Common.Comunication.Requests
{
    public class DisinfectionRequest
    {
        public List<ScanedItem> Threats { get; set; }= new  List<ScanedItem>();

        public string UserName { get; set; } = WindowsIdentity.GetCurrent().Name;
    }
}

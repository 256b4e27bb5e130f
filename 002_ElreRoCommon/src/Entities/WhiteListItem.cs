/*
 * Whitelist path entries. The path constructor assigns a new Guid Id, while the parameterless one
 * leaves Id as Guid.Empty and Path null. WhiteListItemView adds a Checked flag.
 */
using ElreRo.Language;
using System;

namespace ElreRo.Common.Entities
{
    public class WhiteListItem 
    {
        public Guid Id { get; set; }
        public string Path { get; set; }

        public WhiteListItem()
        {

        }
        public WhiteListItem(string path)
        {
            this.Id = Guid.NewGuid();
            this.Path = path;
        }
    }

    public class WhiteListItemView : WhiteListItem
    {
        public bool Checked { set; get; }
    }
}

/*
 * One node in a tree of sensorial profile levels, linked down to its children and up to its
 * parent, with text helpers for display.
 */
using System.Collections.Generic;
using AppTurismo.Model.Elements;

namespace AppTurismo.Model.SensorialProfile
{
    public class SensorialProfileLevel
    {
        public string id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public List<SensorialProfileLevel> nextLevel { get; set; }
        public SensorialProfileLevel parent { get; set; }
        public string managedDescription
        {
            get
            {
                // Replaces real line breaks and literal backslash-n sequences with spaces, so the
                // description reads as one line.
                return description.Replace('\n', ' ').Replace("\\n", " ");
            }
        }

        /// <summary>
        /// Walks up the parent chain and prefixes each ancestor's description. E.g. root "Wine",
        /// child "Red" and leaf "Dry" give "Wine &gt; Red &gt; Dry".
        /// </summary>
        public string FullPath { 
            get
            {
                string res = managedDescription;
                for (SensorialProfileLevel cur = parent; cur != null; cur = cur.parent)
                {
                    res = cur.managedDescription + " > " + res;
                }
                return res;
            }
        }
    }
}

/*
 * Carries an indexed path string and a set of indexed types, where the set keeps no duplicates.
 */
using TalriZa.Model;
using System.Collections.Generic;

namespace TalriZa.PageModels
{
    public class NavigationPathDetails
    {
        public string IndexedRelaltivePath { get; set; }

        public HashSet<IndexedType> ExpandTypes { get; set; }
    }
}

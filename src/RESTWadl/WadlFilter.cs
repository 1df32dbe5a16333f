/*
 * Keeps parsed WADL filters in a static three-level cache: organization pk, then a string key,
 * then a WadlFilters map from resource href to WadlFilter.
 */
using System.Collections.Generic;
using RestExcelAddIn.RESTXsd;

namespace RestExcelAddIn.RESTWadl
{
    public class WadlFiles : Dictionary<string, WadlFilters> { }

    public class WadlOrgs : Dictionary<int, WadlFiles> { }

    public class RestWadl
    {

        /// <summary>
        /// Static.
        /// </summary>
        public static WadlOrgs wadlorgs = new WadlOrgs();

        /// <summary>
        /// Clears from the innermost level outwards and then empties the top map, so no filter or
        /// map is left populated.
        /// </summary>
        public static void ClearWadlCache()
        {
            foreach (KeyValuePair<int, WadlFiles> files in wadlorgs) {
                foreach (KeyValuePair<string, WadlFilters> filters in files.Value) {
                    foreach (KeyValuePair<string, WadlFilter> filter in filters.Value)
                        filter.Value.Clear();
                    filters.Value.Clear();
                }
                files.Value.Clear();
            }

            wadlorgs.Clear();
        }
    }
}

/*
 * Reads WADL XML as a SAX stream and fills a WadlFilters map with one WadlFilter per resource that
 * has a "view" sub-resource. A registered path handler opens a WadlFilter when a matching request
 * element starts and releases it when that element ends. Between those points, the start and end
 * callbacks build WadlFilterParam and WadlFilterOption objects. Doc elements supply titles and
 * languages, and default-value child elements fill the current parameter's default. All of this
 * state is kept in fields, so elements must nest as request, param, option.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using RestExcelAddIn.RESTConn;
using RestExcelAddIn.RESTParsers;
using RestExcelAddIn.RESTXsd;

namespace RestExcelAddIn.RESTWadl
{
    /// <summary>
    /// Parse the filter parameters of a WADL.
    /// </summary>
    public class WadlFilterParser : SAXParser
    {
        /// <summary>
        /// The filter, parameter and option currently under construction. Each is null outside its
        /// element.
        /// </summary>
        WadlFilters filters;
        WadlFilter filterParams;
        WadlFilterParam filterParam;
        WadlFilterOption filterOption;

        /// <summary>
        /// The doc element seen inside the current parameter or option, read when that element
        /// ends.
        /// </summary>
        ElementInfo filterParamDoc;
        ElementInfo filterOptionDoc;

        /// <summary>
        /// Construct parser.
        /// </summary>
        /// <param name="filters">Filters to be populated with data from the parser.</param>
        /// <param name="stream">Input stream (XML).</param>
        public WadlFilterParser(WadlFilters filters, Stream stream, HttpWebRequestState requestState) : base(stream, requestState, false)
        {
            this.filters = filters;

            path.AddPathHandler(
                "/application/resources/resource/resource/resource/method/request",
                (sender, eia) => {
                    // application/resources/resource/resource/resource/method/request
                    // [0]         [1]       [2]      [3]      [4]    [5]
                    if (eia[3].TryGetAttribute("path", out var method) &&
                        string.CompareOrdinal(method, "view") == 0 &&
                        eia[2].TryGetAttribute("path", out var href)) {
                        // Without a request state, the filter is created for org pk 0.
                        filterParams = new WadlFilter(requestState?.orgPk ?? 0);
                        // A duplicate path keeps the filter stored first. The new one still
                        // collects parameters but is not stored.
                        if (!filters.ContainsKey(href))
                            filters.Add(href, filterParams);
                        return true;
                    }

                    return false;
                },
                (sender, ei) => {
                    // Clearing at the end of the request makes any param outside a view request
                    // fail in EndParam.
                    filterParams = null;
                });
        }

        public async Task ParseXMLAsync(CancellationToken ct)
        {
            await ParseAsync(ct);
        }

        protected override void HandleStartElement(ElementInfo elementInfo, int activePath)
        {
            switch (elementInfo.Name) {
                case "param":
                    StartParam(this, elementInfo);
                    break;
                case "option":
                    StartOption(this, elementInfo);
                    break;
                case "doc":
                    StartDoc(this, elementInfo);
                    break;
                case "default":
                    // These child elements feed the open parameter's default. They are ignored
                    // through the null-conditional calls outside a param, or when the default is
                    // not an href or an interim date.
                    filterParam?.AddDefault(elementInfo.Value);
                    break;
                case "href":
                    filterParam?.DefaultAsHref?.SetHref(elementInfo.Value);
                    break;
                case "title":
                    filterParam?.DefaultAsHref?.SetTitle(elementInfo.Value);
                    break;
                case "date":
                    filterParam?.DefaultAsInterimDate?.SetDate(elementInfo.Value);
                    break;
                case "interim":
                    filterParam?.DefaultAsInterimDate?.SetInterim(elementInfo.Value);
                    break;
            }
        }

        protected override void HandleEndElement(ElementInfo elementInfo, int activePath)
        {
            switch (elementInfo.Name) {
                case "param":
                    EndParam(this, elementInfo);
                    break;
                case "option":
                    EndOption(this, elementInfo);
                    break;
                case "doc":
                    EndDoc(this, elementInfo);
                    break;
            }
        }

        /// <summary>
        /// Start param.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="ei"></param>
        private void StartParam(object sender, ElementInfo ei)
        {
            // The new parameter is linked to the open filter, which may be null here. That case is
            // rejected in EndParam. group defaults to an empty string.
            filterParam = new WadlFilterParam(filterParams);
            filterParamDoc = null;
            filterParam.name = ei.GetAttribute("name");
            filterParam.type = ei.GetAttribute("type");
            filterParam.style = ei.GetAttribute("style");
            filterParam.required = ei.GetAttribute("required");
            filterParam.@operator = ei.GetAttribute("operator");
            filterParam.lookup = ei.GetAttribute("lookup");
            filterParam.group = ei.GetAttribute("group", "");
            filterParam.tips = ei.GetAttribute("tips");
        }

        /// <summary>
        /// End param.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="ei"></param>
        private void EndParam(object sender, ElementInfo ei)
        {
            // A param outside a view request stops parsing as invalid WADL.
            if (filterParams == null)
                throw new SAXParserException("Invalid WADL");
            // Title and language come from the doc element captured during the param.
            if (filterParamDoc != null) {
                filterParam.lang = filterParamDoc.GetAttribute("lang");
                filterParam.title = filterParamDoc.GetAttribute("title");
                filterParamDoc = null;
            }
            filterParams.Add(filterParam);

            // If the parameter is a Lookup...
            if (filterParam.DefType == XsdDefType.ForeignKeyStructure) {
                // For a lookup parameter whose default has a title, the title is written into the
                // client's cached titles for this org and href.
                var defaultTitle = filterParam.DefaultAsHref?.Title;
                if (!string.IsNullOrEmpty(defaultTitle)) {
                    RestClient.UpdateCachedTitle(requestState?.orgPk ?? 0, filterParam.DefaultAsHref.HRef, defaultTitle);
                }
            }

            filterParam = null;
        }

        /// <summary>
        /// Start option.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="ei"></param>
        private void StartOption(object sender, ElementInfo ei)
        {
            filterOption = new WadlFilterOption();
            filterOption.value = ei.GetAttribute("value");
        }

        /// <summary>
        /// End option.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="ei"></param>
        private void EndOption(object sender, ElementInfo ei)
        {
            // An option outside a param is invalid WADL.
            if (filterParam == null)
                throw new SAXParserException("Invalid WADL");
            if (filterOptionDoc != null) {
                filterOption.lang = filterOptionDoc.GetAttribute("lang");
                filterOption.title = filterOptionDoc.GetAttribute("title");
                filterOptionDoc = null;
            }
            filterParam.Options.Add(filterOption);
            filterOption = null;
        }

        /// <summary>
        /// Start doc.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="ei"></param>
        private void StartDoc(object sender, ElementInfo ei)
        {
            // A doc belongs to the option if one is open, otherwise to the parameter. After
            // EndOption, a later doc goes to the parameter.
            if (filterOption == null)
                filterParamDoc = ei;
            else
                filterOptionDoc = ei;
        }

        /// <summary>
        /// End doc.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="ei"></param>
        private void EndDoc(object sender, ElementInfo ei)
        {
            // No clean up required
        }
    }
}

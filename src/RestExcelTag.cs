/*
 * Holds one report link as a JSON record using System.Web.Helpers.Json. ToJson copies the query
 * list's string form into reportQuery before encoding. FromJson gives the record a new id when it
 * has none, and rebuilds the query list from that string. Save and Load only add file reading and
 * writing.
 */
using RestExcelAddIn.RESTConn;
using System;
using System.IO;
using System.Web.Helpers;

namespace RestExcelAddIn
{
    public class RestExcelTag
    {
        public string id; // unikāls taga ID pēc dokumenta ielādes
        public int orgPk; // aktīvā organizācijas PK
        public int reportPk; // atsaucas uz atskaites definīciju
        public string reportName; // atskaites nosaukums
        public QueryWithParams reportQueryList;

        public string reportQuery { get; set; }

        /// <summary>
        /// When Loading is true, id stays null so that FromJson can keep the stored id or create
        /// one.
        /// </summary>
        public RestExcelTag(int orgPk, int reportPk, string reportName, QueryWithParams reportQueryList, bool Loading = false)
        {
            if (!Loading) id = Guid.NewGuid().ToString();
            this.orgPk = orgPk;
            this.reportPk = reportPk;
            this.reportName = reportName;
            this.reportQueryList = reportQueryList;
        }

        /// <summary>
        /// Used by Json.Decode, which then fills in the decoded values.
        /// </summary>
        public RestExcelTag() : this(0, 0, "", new RestExcelAddIn.RESTConn.QueryWithParams(), Loading: true)
        {

        }

        public string ToJson()
        {
            this.reportQuery = reportQueryList.ToString();
            return Json.Encode(this);
        }

        public static RestExcelTag FromJson(string value)
        {
            RestExcelTag result = Json.Decode<RestExcelTag>(value);
            if (result.id == null) result.id = Guid.NewGuid().ToString();
            // If the decoded query list has no Path, it is rebuilt from the saved reportQuery
            // string.
            if (result.reportQueryList.Path == null) result.reportQueryList = new QueryWithParams(result.reportQuery, false);
            return result;
        }   

        public void Save(string path)
        {
            // Overwrites any existing file at path.
            File.WriteAllText(path, ToJson());
        }

        public static RestExcelTag Load(string path)
        {
            return FromJson(File.ReadAllText(path));
        }
    }
}

/*
 * Callback interface for reporting schema locations, login prompts and queued-task stages:
 * connection initialization, task addition, connection get and free, task start, success, failure
 * and exception.
 */
using System.Windows.Forms;
using RestExcelAddIn.RESTXsd;
using RestExcelAddIn.RESTWadl;

namespace RestExcelAddIn.RESTConn
{
    public interface RestEvents
    {
        void FillXsdLocations(XsdLocations schemaLocations);

        // security
        void DoLoginForm(int count, string msg);

        // queue tasks
        void InitConn(int defaultOrgPk, int connPk, string user, string password);
        /// <summary>
        /// This overload identifies the connection by keys alone, without user name or password.
        /// </summary>
        void InitConn(int pk, int connPk, int OrgPk);
        void AddTask(int pk, string query);
        void GetConnection(int pk, int connPk, string query);
        void FreeConnection(int pk, int connPk);
        void TaskStart(int pk, int connPk, string query);
        void TaskSuccess(int pk, int connPk, string query);
        void TaskFailure(int pk, int connPk, string query);
        void TaskException(int pk, int connPk, string msg);
    }
    public delegate void RestTaskAction();
}

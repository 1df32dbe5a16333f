/*
 * Wraps a REST href such as "/rest/customer/42" and lazily splits it into an object name, a
 * trailing id and an integer pk. One parse, on first access to any part, fills all three. The
 * static Extract helpers build a throwaway instance to read a single part. Title holds a display
 * title and fires a one-shot callback when it is set.
 */
using RestExcelAddIn.RESTWadl;

namespace RestExcelAddIn.RESTParsers
{
    public class JalvodexPkHRef
    {
        private string _href;
        private string _objectName;
        private int _pk;
        private string _id;
        private string title;

        /// <summary>
        /// Runs once, on the next Title assignment, and is then cleared. Like the other
        /// ScriptIgnore members it is left out of JavaScriptSerializer output.
        /// </summary>
        [System.Web.Script.Serialization.ScriptIgnore] // Lookup Titles
        public OnSetLookupTitle OnSetLookupTitle { get; set; }

        public JalvodexPkHRef()
        {
            Init(null);
        }

        public JalvodexPkHRef(string href)
        {
            Init(href);
        }

        /// <summary>
        /// A null or empty href is settled at once, with pk 0 and empty parts, so no parse ever
        /// runs. A non-empty href gets the sentinels null and -1, which make the getters call
        /// ParseHRef on demand. Title is reset in both cases.
        /// </summary>
        protected void Init(string href)
        {
            if (string.IsNullOrEmpty(href)) {
                _href = "";
                _objectName = "";
                _pk = 0;
                _id = "";
                title = "";
            } else {
                _href = href;
                _objectName = null;
                _pk = -1;
                _id = null;
                title = "";
            }
        }

        private void ParseHRef()
        {
            // "/rest/customer/42" splits into "", "rest", "customer" and "42", because the leading
            // slash yields an empty first part, so "rest" must be at index 1. That gives
            // objectName "customer", id "42" and pk 42. An id like "abc" stays as the id, with pk
            // 0.
            var parts = _href.Split('/');
            if (parts.Length > 2 && string.CompareOrdinal(parts[1], "rest") == 0) {
                _objectName = parts[2];
                _id = parts[parts.Length - 1];
                if (int.TryParse(_id, out _pk)) return;
                _pk = 0;
            } else {
                _objectName = "";
                _pk = 0;
                _id = "";
            }
        }

        public string HRef
        {
            get => _href;
            // Reassigning re-runs Init, so cached parts are discarded and Title is cleared.
            set => Init(value);
        }

        [System.Web.Script.Serialization.ScriptIgnore]
        public string objectName
        {
            get {
                if (_objectName == null) ParseHRef();
                return _objectName;
            }
        }

        [System.Web.Script.Serialization.ScriptIgnore]
        public int pk
        {
            get {
                if (_pk == -1) ParseHRef();
                return _pk;
            }
        }

        [System.Web.Script.Serialization.ScriptIgnore]
        public string id
        {
            get {
                if (_id == null) ParseHRef();
                return _id;
            }
        }

        public bool IsEmptyPk() {
            return (pk == 0);
        }

        public bool IsInvalidHRef() {
            return (string.IsNullOrEmpty(objectName) || string.IsNullOrEmpty(id));
        }

        public bool IsEmpty() {
            return (string.IsNullOrEmpty(_href));
        }

        public static int ExtractPk(string href) {
            return new JalvodexPkHRef(href).pk;
        }

        public static string ExtractId(string href) {
            return new JalvodexPkHRef(href).id;
        }

        public static string ExtractObjectName(string href) {
            return new JalvodexPkHRef(href).objectName;
        }

        public string Title
        {
            get => title;
            set {
                title = value;
                OnSetLookupTitle?.Invoke(title);
                OnSetLookupTitle = null;
            }
        }

        public string ReplaceValue(string value)
        {
            // Keeps everything up to and including the last slash and appends value, so
            // "/rest/customer/42" with "7" gives "/rest/customer/7". With no slash the result is
            // value alone.
            return _href.Substring(0, _href.LastIndexOf('/') + 1) + value;
        }
    }
}

/*
 * Builds a tree of column metadata keyed by the dot-separated parts of column names, so that
 * nested row elements can be matched to the column they fill. Inner parts become Node entries, and
 * the last part becomes a Field entry that holds the metadata.
 */
using RestExcelAddIn.RESTConn;
using RestExcelAddIn.RESTXsd;
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RestExcelAddIn.RESTParsers
{
    public class ColumnDict : Dictionary<string, ColumnDict>
    {
        public string Name { get; set; }
        public ColumnDictType Type { get; set; }
        public JalvodexTableColumnMetadata Column { get; set; }

        public ColumnDict(string name, bool isField)
        {
            this.Name = name;
            this.Type = isField ? ColumnDictType.Field : ColumnDictType.Node;
        }

        /// <summary>
        /// A name seen again is marked DuplicateField when either occurrence is a field. For
        /// example, adding "A.B" and then "A" leaves A with child B and also its own column.
        /// </summary>
        private ColumnDict GetOrAddDict(string name, bool isField)
        {
            ColumnDict dict;
            this.TryGetValue(name, out dict);

            if (dict == null)
            {
                dict = new ColumnDict(name, isField);
                Add(name, dict);
            }
            else if (isField || dict.Type == ColumnDictType.Field)
            {
                dict.Type = ColumnDictType.DuplicateField;
            }

            return dict;
        }

        private void AddColumn(string[] nameSplit, JalvodexTableColumnMetadata column, int fieldIdx, int idx)
        {
            ColumnDict dict = GetOrAddDict(nameSplit[idx], (idx == fieldIdx));
            if (idx == fieldIdx)
            {
                dict.Column = column;
            }
            else
            {
                dict.AddColumn(nameSplit, column, fieldIdx, idx+1);
            }
        }

        public void AddColumn(string name, JalvodexTableColumnMetadata column)
        {
            // For "A.B.C", fieldIdx is 2, so A and B become nodes and C receives the column.
            string[] nameSplit = name.Split('.');
            AddColumn(nameSplit, column, nameSplit.Length-1, 0);
        }

        public bool HasColumn { get { return Column != null; } }
        public bool IsDuplicateField { get { return Type == ColumnDictType.DuplicateField; } }
    }
}

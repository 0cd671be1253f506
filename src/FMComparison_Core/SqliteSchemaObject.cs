/*
 * Data holder whose properties mirror the columns of SQLite's schema table: type, name, tbl_name,
 * rootpage and sql.
 */
using System;

namespace FMComparison_Core
{
    public class SqliteSchemaObject
    {
        public string type { get; set; }
        public string name { get; set; }
        public string tbl_name { get; set; }
        public Int32 rootpage { get; set; }
        public string sql { get; set; }

        public SqliteSchemaObject()
        {
        }
    }
}

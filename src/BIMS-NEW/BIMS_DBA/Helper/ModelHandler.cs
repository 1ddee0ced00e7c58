/*
 * Maps the rows of a DataTable onto new instances of T by matching each column name to a public
 * property of the same name and converting the cell value to that property's type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace BIMS_DBA.Helper
{
    /// <summary>
    /// 将数据表的每一行填充为一个数据模型(列值赋给同名属性)
    /// </summary>
    public class ModelHandler<T> : IDisposable where T : new()
    {
        public List<T> FillModel(DataTable dt)
        {
            // An empty table yields an empty list; rows keep their table order.
            List<T> list = new List<T>();
            foreach (DataRow row in dt.Rows)
            {
                T model = new T();
                foreach (DataColumn col in dt.Columns)
                {
                    // Lookup is by exact, case-sensitive name; columns with no matching property
                    // are skipped.
                    PropertyInfo p = typeof(T).GetProperty(col.ColumnName);
                    // DBNull cells are skipped, so the property keeps its default value;
                    // Convert.ChangeType throws when a value cannot be converted.
                    if (p != null && row[col] != DBNull.Value)
                        p.SetValue(model, Convert.ChangeType(row[col], p.PropertyType), null);
                }
                list.Add(model);
            }
            return list;
        }

        /// <summary>
        /// Nothing to release; it exists so callers can wrap the handler in a using block.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

/*
 * Flattens any sequence into rows of display values, one value per ColumnInfo, for printing. A
 * single ObjectDataProvider is handed to each column's binding conversion and repointed at each
 * source object in turn. Columns whose binding cannot be converted give null cells, and the rest
 * pass the evaluator's Target through ProcessObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using Lantavex.UI.Generic;

namespace Lantavex.UI.Desktop
{
    /// <summary>
    /// Třída pro tisk
    /// </summary>
    public static class DataGridPrintUtils
    {
        /// <summary>
        /// Převede části objektu na hodnoty property
        /// </summary>
        /// <param name="source">Zdroj</param>
        /// <param name="columns">Sloupce datagridu</param>
        /// <returns>List hodnot</returns>
        public static IEnumerable<ListOfObject> XFormEnumerable(this IEnumerable source, IEnumerable<ColumnInfo> columns)
        {
            ObjectDataProvider dsp = new ObjectDataProvider();
            var cols = columns.Select(col => (col, BindingEvaluator.ConvertBinding(col.binding, dsp, col.SortMemberPath)))
                .Select(colandb => colandb.Item2 == null ? (null, colandb.col) : (new BindingEvaluator(colandb.Item2), colandb.col));

            foreach (object o in source)
            {
                dsp.ObjectInstance = o;

                // cols is a deferred query, so the conversions and evaluators are rebuilt for
                // every row here.
                yield return new ListOfObject(cols.Select(col => col.Item1 != null ? col.col.ProcessObject(col.Item1.Target) : null));
            }
        }

        /// <summary>
        /// Items z datagrideru
        /// </summary>
        [Serializable]
        public class ListOfObject
        {
            /// <summary>
            /// The list copies the values at once, which is required because the next row reassigns
            /// the shared provider.
            /// </summary>
            public ListOfObject(IEnumerable<object> e)
            {
                Items = new List<object>(e);
            }

            public List<object> Items { get; private set; }
        }
    }
}

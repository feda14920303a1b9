/*
 * Deletes overview items from the database inside a transaction. The base class calls the
 * subclass's RemoveItemsFromDB. If that throws, it prompts the user and returns without
 * committing. It refuses to commit while tracked changes remain. The standard deletor combines
 * each item's key comparer with OR and bulk-deletes the matching rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lantavex.Entity;
using Lantavex.UI.Desktop;
using CSBeHereEFModel;
using Csbehere.Properties;
using Csbehere.Utils;
using Z.EntityFramework.Plus;
using Csbehere.Dialogs.ExceptionViewer;

namespace Csbehere.Modules {
	public abstract class CSBeHereOverviewDeletor<ItemClass> : OverviewDeletor<ItemClass> {
		public override void RemoveItemsFromStorage(List<ItemClass> items) {
			using var dbctx = new CsbehereDbContext();
			using var trans = dbctx.BeginTransaction();
			try {
				RemoveItemsFromDB(dbctx, items);
			}
			catch (Exception ex) {
				ExceptionViewerPrompt.PromptUserAsync(ex, Labels.NelzeSmazatZobrazitDetaily, ExceptionPropagation: ExceptionPropagation.LogAndBT);
				return;
			}
			// Subclasses must delete through direct statements, because no SaveChanges runs and
			// tracked edits would never reach the database.
			if (dbctx.ChangeTracker.HasChanges()) {
				throw new Exception("RemoveItemsFromDB incorrect - leaves changes in context!");
			}
			trans.Commit();
		}
		protected abstract void RemoveItemsFromDB(CsbehereDbContext ctx, List<ItemClass> items);
	}

	public class CsBeHereOverviewStandardDeletor<ItemClass> : CSBeHereOverviewDeletor<ItemClass> where ItemClass : class, IKeyEquatable<ItemClass> {
		protected override void RemoveItemsFromDB(CsbehereDbContext ctx, List<ItemClass> items) {
			// items must not be empty, or First throws.
			var equalityExpression = items.First().GetKeyComparer();
			foreach (var item in items.Skip(1)) {
				equalityExpression = equalityExpression.OrElse(item.GetKeyComparer());
			}
			// Taking Count + 1 rows makes an over-broad filter show up as a mismatch: 3 items
			// matching 5 rows delete 4 and throw. Two identical items delete 1 and throw, and the
			// uncommitted transaction is then not kept.
			int deleteCount = ctx.Set<ItemClass>().Where(equalityExpression).Take(items.Count + 1).Delete();
			if (deleteCount != items.Count) {
				throw new ApplicationException(string.Format(Labels.SmazaniSelhalo, deleteCount, items.Count));
			}
		}
	}
}

/*
 * Deletes a person's most recent work-time change inside a transaction and reports whether it was
 * the change the caller expected. It returns false with a message box text and caption when the
 * change was not the expected one or is already authorized.
 */
using System;
using CSBeHereEFModel;
using Lantavex.Entity;

namespace MilaLio.Modules {
    public static class MyWorkTimeChangesUtils {

        public static bool CancelLast(CsbehereDbContext dbctx, worktimechange wtc, int loggedPersonId, out string messageBoxText, out string caption) {
            try
            {
                using (TransactionForNotifications t = dbctx.BeginTransaction()) {
                    // The database routine removes the logged person's latest change and returns
                    // its id, or null when nothing was removed.
                    int? lid = dbctx.deletelastworktimechange(loggedPersonId);

                    if (lid.HasValue) {
                        // A different id means wtc is no longer the latest change; returning here
                        // disposes the transaction without calling Commit.
                        if (lid.Value != wtc.worktimechangeid) {
                            messageBoxText = "Mazaná změna už není poslední změna prezence (v mezičase někdo již tuto změnu smazal nebo vytvořil jinou změnu prezence)";
                            caption = "Úprava zamítnuta";
                            return false;
                        }
                    } else {
                        messageBoxText = "Někdo již tuto změnu prezence smazal";
                        caption = "Úprava zamítnuta";
                        return false;
                    }
                    t.Commit();
                }
            }
            catch (Exception ex)
            {
                // Only the already-authorized failure becomes a refusal; any other exception is
                // rethrown to the caller.
                if (PresenceAlreadyAuthorizedException.IsExceptionAlreadyAuthorizedException(ex))
                {
                    messageBoxText = "Změna pracovní doby je už autorizována.";
                    caption = "Úprava zamítnuta";
                    return false;
                }
                else
                    throw;
            }
            messageBoxText = null;
            caption = null;
            return true;
        }

    }
}

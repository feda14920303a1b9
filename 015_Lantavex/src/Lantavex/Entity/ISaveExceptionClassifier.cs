using System;

namespace Lantavex.Entity
{
    /// <summary>
    /// Tells whether a save failure carries a message meant for the user.
    /// </summary>
    public interface ISaveExceptionClassifier
    {
        bool IsUserShowableException(Exception ex, out string usermessage);
    }
}

/*
 * Marks a presence write that the database refused because the span is already authorized; Save
 * rethrows matching failures as this type so callers can catch it specifically.
 */
using System;
using System.Data.SqlClient;

namespace MilaLio.Modules;

public class PresenceAlreadyAuthorizedException : Exception
{
	public PresenceAlreadyAuthorizedException()
    {
    }

    public PresenceAlreadyAuthorizedException(string message)
        : base(message)
    {
    }

    public PresenceAlreadyAuthorizedException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    protected PresenceAlreadyAuthorizedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
    {
    }

    /// <summary>
    /// Walks the exception and its inner exceptions; the first SqlException found decides,
    /// returning true only for error number 50004, and a chain without one yields false.
    /// </summary>
    public static bool IsExceptionAlreadyAuthorizedException(Exception e)
    {
	    while (true)
	    {
		    switch (e)
		    {
			    case SqlException sqlException:
			    {
				    if (sqlException.Number == 50004) // "Nemoze existovat dve polavuty v jednom case (PresenceAlreadyAuthorizedException)" z getFreeSequencesDateTimeIntervals
					    return true;

				    return false;
			    }
		    }
		    if (e.InnerException == null)
			    return false;

		    e = e.InnerException;
	    }
    }
}

/*
 * Pulls a readable message out of a faulted task's exception. It returns the first
 * FirebaseException found in any flattened inner exception's InnerException chain, else the first
 * inner message, else the outer message; null gives an empty string.
 */
using System;
using Firebase;

namespace belvevik 
{
	public partial class AuthProvider
	{
		// The message of the Firebase error inside a faulted task's exception.
		private string GetFireBaseError(AggregateException exception)
		{
			if (exception == null) {
				return string.Empty;
			}
			AggregateException flat = exception.Flatten ();
			foreach (Exception inner in flat.InnerExceptions) {
				for (Exception e = inner; e != null; e = e.InnerException) {
					FirebaseException firebaseException = e as FirebaseException;
					if (firebaseException != null) {
						return firebaseException.Message;
					}
				}
			}
			return flat.InnerExceptions.Count > 0 ? flat.InnerExceptions[0].Message : exception.Message;
		}
	}
}

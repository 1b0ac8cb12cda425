// Stand-in for Google's Firebase core SDK (FirebaseApp, FirebaseException): the dependency check always
// finds everything available; FirebaseException carries the error code of a failed Firebase call.
using System;
using System.Threading.Tasks;

namespace Firebase
{
	public enum DependencyStatus
	{
		Available,
		UnavailableOther
	}

	public sealed class FirebaseApp
	{
		// Completes on another thread, as the real check does.
		public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
		{
			// Always Available; the real check may report other statuses.
			return Task.Run(() => DependencyStatus.Available);
		}
	}

	public class FirebaseException : Exception
	{
		public int ErrorCode { get; private set; }

		public FirebaseException(int errorCode, string message) : base(message)
		{
			ErrorCode = errorCode;
		}
	}
}

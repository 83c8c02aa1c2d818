/*
 * Wraps an application Uri and reports it, through ToString, as the Uri's local path.
 */
using System;

namespace SolmeRex.FFP
{
	public class ApplicationFilterRule
	{
		private Uri _applicationUri;

		public ApplicationFilterRule(Uri applicationUri) {
			_applicationUri = applicationUri;
		}

		public Uri ApplicationUri {
			get { return _applicationUri; }
		}

		public override string ToString() {
			return _applicationUri.LocalPath;
		}
	}
}

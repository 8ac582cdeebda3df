using System;
using System.Windows.Threading;
using System.Windows;

namespace Ralsalio.Controls {
	/// <summary>
	/// Provides static methods for dispatching an <see cref="System.Action" />.
	/// </summary>
	public static class DispatcherUtil {

		/// <summary>
		/// Invokes the specified <see cref="Action" /> synchronously.
		/// </summary>
		/// <param name="action">The <see cref="Action" /> to invoke.</param>
		public static void Invoke(Action action) {
			// Without a running application there is no dispatcher, and the action runs on the
			// calling thread.
			Dispatcher dispatcher = Application.Current != null ? Application.Current.Dispatcher : null;

			// Already on the dispatcher thread, the action runs inline to avoid queuing behind
			// itself.
			if(dispatcher == null || dispatcher.CheckAccess()) {
				action();
			} else {
				dispatcher.Invoke(action, new object[0]);
			}
		}

		/// <summary>
		/// Invokes the specified <see cref="Action" /> asynchronously.
		/// Use if this resource is cross-threaded.
		/// </summary>
		/// <param name="action">The <see cref="Action" /> to invoke.</param>
		public static void BeginInvoke(Action action) {
			Dispatcher dispatcher = Application.Current != null ? Application.Current.Dispatcher : null;

			if(dispatcher == null || dispatcher.CheckAccess()) {
				// On the dispatcher thread this runs at once and returns only when done, not
				// queued.
				action();
			} else {
				dispatcher.BeginInvoke(action, new object[0]);
			}
		}
	}
}

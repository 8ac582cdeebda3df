// Stand-in for MVVM Foundation's Messenger (MvvmFoundation.Wpf.Messenger), whose ObservableObject and
// RelayCommand are carried in 003_RalsalioControls/src/MvvmFoundation/Wpf. Written from the callers in this
// tree: colleagues register callbacks under a message key and NotifyColleagues calls every callback
// registered under that key, handing on the parameter.
using System;
using System.Collections.Generic;

namespace MvvmFoundation.Wpf
{
	/// <summary>
	/// Passes messages between view models and the windows that host them. A callback is registered
	/// with or without a parameter; NotifyColleagues calls each callback of the message in the order of
	/// registration. A callback with a parameter of type T receives the parameter when it is null or a T,
	/// and is skipped otherwise.
	/// </summary>
	public class Messenger
	{
		private class Registration
		{
			public Delegate Callback;
			public Type ParameterType;
		}

		private readonly Dictionary<string, List<Registration>> Registrations = new Dictionary<string, List<Registration>>();

		private readonly object Sync = new object();

		public void Register(string message, Action callback)
		{
			this.Add(message, callback, null);
		}

		public void Register<T>(string message, Action<T> callback)
		{
			this.Add(message, callback, typeof(T));
		}

		private void Add(string message, Delegate callback, Type parameterType)
		{
			if (string.IsNullOrEmpty(message))
				throw new ArgumentException("'message' cannot be null or empty.");
			if (callback == null)
				throw new ArgumentNullException("callback");

			lock (this.Sync)
			{
				List<Registration> list;
				if (!this.Registrations.TryGetValue(message, out list))
				{
					list = new List<Registration>();
					this.Registrations[message] = list;
				}
				list.Add(new Registration { Callback = callback, ParameterType = parameterType });
			}
		}

		public void NotifyColleagues(string message)
		{
			this.NotifyColleagues(message, null);
		}

		public void NotifyColleagues(string message, object parameter)
		{
			if (string.IsNullOrEmpty(message))
				throw new ArgumentException("'message' cannot be null or empty.");

			Registration[] targets;
			lock (this.Sync)
			{
				List<Registration> list;
				if (!this.Registrations.TryGetValue(message, out list))
					return;
				// A copy, so a callback may register further callbacks while the message is delivered.
				targets = list.ToArray();
			}

			foreach (var target in targets)
			{
				if (target.ParameterType == null)
				{
					((Action)target.Callback)();
				}
				else if (parameter == null ? !target.ParameterType.IsValueType || Nullable.GetUnderlyingType(target.ParameterType) != null : target.ParameterType.IsInstanceOfType(parameter))
				{
					try
					{
						target.Callback.DynamicInvoke(parameter);
					}
					catch (System.Reflection.TargetInvocationException Bummer) when (Bummer.InnerException != null)
					{
						// The callback's own exception reaches the caller, as with a direct call.
						System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(Bummer.InnerException).Throw();
					}
				}
			}
		}
	}
}

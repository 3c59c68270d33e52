// Stand-in for Steamworks.NET's SteamAPI and CallResult<T>: calls finish at once here, and their results are handed out on RunCallbacks.
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamAPI
	{
		static ulong lastCall = 0;
		static Dictionary<ulong, object> results = new Dictionary<ulong, object>();
		static Dictionary<ulong, System.Action<object>> listeners = new Dictionary<ulong, System.Action<object>>();

		// no Steam client to start: the local stand-in is always there
		public static bool Init()
		{
			return true;
		}

		public static void RunCallbacks()
		{
			List<ulong> ready = new List<ulong>();
			foreach (ulong call in listeners.Keys)
			{
				if (results.ContainsKey(call))
					ready.Add(call);
			}
			ready.Sort();

			foreach (ulong call in ready)
			{
				System.Action<object> listener = listeners[call];
				object result = results[call];
				listeners.Remove(call);
				results.Remove(call);
				listener(result);
			}
		}

		internal static SteamAPICall_t Finish(object result)
		{
			lastCall++;
			results[lastCall] = result;
			return new SteamAPICall_t(lastCall);
		}

		internal static void Listen(SteamAPICall_t call, System.Action<object> listener)
		{
			listeners[call.m_SteamAPICall] = listener;
		}
	}

	public sealed class CallResult<T>
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);

		APIDispatchDelegate handler;

		public static CallResult<T> Create(APIDispatchDelegate func)
		{
			CallResult<T> callResult = new CallResult<T>();
			callResult.handler = func;
			return callResult;
		}

		public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func)
		{
			if (func != null)
				handler = func;

			// The handler always gets bIOFailure false here, while Steamworks.NET passes true when
			// the call failed at the IO level.
			SteamAPI.Listen(hAPICall, result => handler((T)result, false));
		}
	}
}

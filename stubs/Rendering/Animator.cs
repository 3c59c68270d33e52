// Stand-in for UnityEngine's Animator: parameters and the last state asked for are kept; there are no clips, transitions or events.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class Animator : Behaviour {
		[NonSerialized] Dictionary<string, int> ints;
		[NonSerialized] Dictionary<string, bool> bools;
		[NonSerialized] string state;

		Dictionary<string, int> Ints { get { return ints ?? (ints = new Dictionary<string, int>()); } }
		Dictionary<string, bool> Bools { get { return bools ?? (bools = new Dictionary<string, bool>()); } }

		public void SetInteger(string name, int value) { Ints[name] = value; }
		public int GetInteger(string name) { int v; return Ints.TryGetValue(name, out v) ? v : 0; }
		public void SetBool(string name, bool value) { Bools[name] = value; }
		public bool GetBool(string name) { bool v; return Bools.TryGetValue(name, out v) && v; }
		// A trigger is a bool that stays set until ResetTrigger (no transition consumes it).
		public void SetTrigger(string name) { Bools[name] = true; }
		public void ResetTrigger(string name) { Bools[name] = false; }

		public void CrossFade(string stateName, float transitionDuration) { state = stateName; }
	}
}

using System;
using UnityEngine;

namespace Allalor.Igloo.CheatManager {
	/// <summary>
	/// Marks a static parameterless method as a cheat that its key runs.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class CheatKeyCodeAttribute : Attribute {
		public string Category { get; private set; }
		public string Name { get; private set; }
		public KeyCode Key { get; private set; }

		public CheatKeyCodeAttribute(string aCategory, string aName, KeyCode aKey) {
			Category = aCategory;
			Name = aName;
			Key = aKey;
		}
	}
}

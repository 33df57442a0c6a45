// Stand-in for NerdBank.Tools (not served by any registry): marks a static method that the WebDirect handler may serve.
using System;

namespace NerdBank.Tools {
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class WebDirectAttribute : Attribute {
	}
}

/*
 * Maps an integer key to a dictionary of named object values.
 */
using System.Collections.Generic;

namespace Rennora.Reflection {
	public class ComplexTypeCollection:
		Dictionary<int, Dictionary<string,object>> {
	}
}

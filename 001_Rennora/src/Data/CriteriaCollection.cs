/*
 * An ordered list of Criteria objects with no behavior beyond List.
 */
using System.Collections.Generic;

namespace Rennora.Data {
	public class CriteriaCollection: List<Criteria> {
		public CriteriaCollection() {
		}
	}
}

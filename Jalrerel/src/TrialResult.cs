/*
 * Enumeration with three values, Continue, Activate and Order, numbered 0 to 2.
 */
using Cylerio.Support;

namespace Jalrerel {
    public enum TrialResult {
        Continue,
        Activate,
        Order
    }
}

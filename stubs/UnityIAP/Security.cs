// Stand-in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security): no receipt can be shown genuine
// here, so Validate always refuses with IAPSecurityException, and a purchase check that relies on it stays in force.
using System;

namespace UnityEngine.Purchasing.Security {
    public interface IPurchaseReceipt {
    }

    public class IAPSecurityException : Exception {
        public IAPSecurityException(string message) : base(message) {
        }
    }

    public class CrossPlatformValidator {
        /// <summary>The purchases that a store receipt proves; none can be proved here, so it throws.</summary>
        public IPurchaseReceipt[] Validate(string unityIAPReceipt) {
            throw new IAPSecurityException("receipt not valid: no store can confirm a receipt here");
        }
    }
}

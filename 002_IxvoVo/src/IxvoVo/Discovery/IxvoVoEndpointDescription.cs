/*
 * Holds one discovered endpoint's identifier, address list, description text and request flag, and
 * renders them as one display string.
 */
using System.Collections.Generic;

namespace IxvoVo.Discovery {
    public struct IxvoVoEndpointDescription {
        public string Identifier;
        public List<string> Addresses;
        public string DescriptionText;
        public bool isImmediateRequest;

        public override string ToString() {
            string result = DescriptionText;
            result += " ("+Identifier+"|";

            // A null list is skipped, so "Cam" with identifier "x1" and no addresses gives "Cam
            // (x1|)".
            if (Addresses != null) {
                foreach (string address in Addresses) {
                    result += " " + address;
                }
            }

            return result +")";
        }
    }
}

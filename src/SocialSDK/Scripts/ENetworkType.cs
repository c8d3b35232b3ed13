/*
 * Integer network-type constants; None is zero, and CheckInWithNetwork takes them as bytes.
 */
using UnityEngine;

namespace Swim.Social {
    public class ENetworkType {
        public const int None = 0;
        public const int Facebook = 1;
        public const int GameCenter = 2;
        public const int GooglePlay = 3;
        public const int CarrierID = 4;
    }
}

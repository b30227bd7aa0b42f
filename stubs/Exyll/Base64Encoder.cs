// Stand-in for Exyll's Base64Encoder (a Base64 decoder library): hands on to System.Convert.
using System;

namespace Exyll {
    public static class Base64Encoder {
        public static byte[] FromBase64String(string s) {
            return Convert.FromBase64String(s);
        }
    }
}

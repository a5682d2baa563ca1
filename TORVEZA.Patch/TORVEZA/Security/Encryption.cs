/*
 * Computes a file's MD5 digest as a lowercase hex string. It returns null for a null path, a
 * missing file, or any failure while reading or hashing.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TORVEZA.Security {

    public static class Encryption {

        public static string MD5(string file) {
            if(file == null) {
                return null;
            }
            if(File.Exists(file) == false) {
                return null;
            }
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            StringBuilder sBuilder = new StringBuilder();

            try {
                // The whole file is read into memory. Each byte becomes two lowercase hex digits,
                // so the 16-byte digest gives a 32-character string.
                foreach(byte data in md5.ComputeHash(File.ReadAllBytes(file))) {
                    sBuilder.Append(data.ToString("x2"));
                }
            } catch(System.Exception) {
                return null;
            }
            return sBuilder.ToString();
        }
    }
}

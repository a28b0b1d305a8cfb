/*
 * Decides which dropped files are accepted: the drop payload is cast to a string array, and a name
 * passes only when, lowercased, it ends in a dot plus a listed extension.
 */
using System;
using System.Windows.Forms;

namespace PdbConvertor.Core
{
    class Checks
    {
        public static string[] podporovaneExtenze = { "txt", "docx", "pdb" };

        public static bool prijmaSoubor(string s)
        {
            foreach (var ext in podporovaneExtenze)
            {
                if (s != null)
                {
                    if (s.ToLower().EndsWith("." + ext))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A null payload and one that is not a string array both give an empty array.
        /// </summary>
        public static string[] getFileNamesFromDrop(Object o)
        {
            try
            {
                string[] names = (string[])o;
                return names ?? new string[] { };
            }
            catch (Exception)
            {
                return new string[] { };
            }
        }
    }
}

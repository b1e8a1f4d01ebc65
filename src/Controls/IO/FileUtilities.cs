/*
 * Finds files that match a pattern under one folder or a list of roots, optionally walking
 * subfolders, with a shared stop flag checked between folders. FindAllFileMatch gathers every
 * match, while FindFirstFileMatch quits once anything is found. Both reset the flag on entry, so
 * Stop only affects a search already under way. Both funnel into Find, which adds a folder's
 * sorted files before descending into its sorted subfolders.
 */
namespace QuanoDor.Controls.IO
{
    using System;
    using System.Collections;
    using System.IO;

    public class WildCardPath
    {
        public static bool HasWildCard(string path)
        {
            return path.IndexOfAny(new char[] { '*', '?' }) >= 0;
        }
    }

    /// <summary>
    /// File searches that Stop can end from another thread. A folder that is missing or can't be
    /// read gives no match.
    /// </summary>
    public class FileUtilities
    {
        /// <summary>
        /// Shared by all searches and volatile, so a Stop from another thread is seen by the
        /// searching loop.
        /// </summary>
        private static volatile bool stop;

        /// <summary>
        /// Ends the search in progress; the next search starts afresh
        /// </summary>
        public static void Stop()
        {
            stop = true;
        }

        public static string[] FindAllFileMatch(string folder, string pattern, bool recursive)
        {
            // Cleared here, so a Stop called before this search began is forgotten.
            stop = false;
            ArrayList matches = new ArrayList();
            Find(folder, pattern, recursive, matches, false);
            return (string[])matches.ToArray(typeof(string));
        }

        public static string FindFirstFileMatch(string folder, string name, bool recursive)
        {
            return FindFirstFileMatch(new string[] { folder }, name, recursive);
        }

        /// <returns>The first file found under the roots in their order, or null</returns>
        public static string FindFirstFileMatch(string[] roots, string name, bool recursive)
        {
            stop = false;
            ArrayList matches = new ArrayList();
            foreach (string root in roots)
            {
                // Once a root gives a match, later roots are not searched, so roots earlier in the
                // array win.
                if (stop || matches.Count > 0)
                {
                    break;
                }
                Find(root, name, recursive, matches, true);
            }
            return matches.Count > 0 ? (string)matches[0] : null;
        }

        private static void Find(string folder, string pattern, bool recursive, ArrayList matches, bool firstOnly)
        {
            try
            {
                string[] files = Directory.GetFiles(folder, pattern);
                // Sorting makes the match order, and so the first match, stable. For example,
                // a.txt comes before b.txt, and subfolders are then visited in name order.
                Array.Sort(files);
                matches.AddRange(files);
                if (recursive)
                {
                    string[] subfolders = Directory.GetDirectories(folder);
                    Array.Sort(subfolders);
                    foreach (string subfolder in subfolders)
                    {
                        // Stop is only noticed between subfolders, so a single GetFiles call runs
                        // to its end.
                        if (stop || (firstOnly && matches.Count > 0))
                        {
                            return;
                        }
                        Find(subfolder, pattern, true, matches, firstOnly);
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (ArgumentException)
            {
            }
        }
    }
}

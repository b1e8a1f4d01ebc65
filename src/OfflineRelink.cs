namespace QuanoDor.SoltaDor
{
    using System;
    using System.IO;
    using System.Collections;

    using Sony.Vegas;
    using QuanoDor.Controls.Diags;
    using QuanoDor.Controls.IO;

    /// <summary>
    /// Class to attemp to resolve offline media in a Vegas Pro project
    /// </summary>
    public class OfflineRelink
    {
        /// <summary>
        /// Set by Stop and cleared at the start of every SearchForFile call.
        /// </summary>
        bool stopRequested;

        /// <summary>
        /// Maps a folder stored in the project to the folder where a file from it was found by full
        /// search. Entries are only ever added, so the first mapping per folder is kept for this
        /// object's lifetime.
        /// </summary>
        Hashtable searchCache = new Hashtable();
        
        /// <summary>
        /// The constructor
        /// </summary>
        public OfflineRelink()
        {

        }

        #region PROPERTIES

        /// <summary>
        /// Indicates whether the search has been aborted
        /// </summary>
        public bool StopRequested
        {
            get
            {
                return stopRequested;
            }
        }

        /// <summary>
        /// Indicates whether the project has offline media
        /// </summary>
        public static bool HasOfflineMedia
        {
            get
            {
                // Media that fail IsValid are skipped and never count as offline. A VegasInfo must
                // already have been constructed, or Vegas is null here.
                foreach ( Media m in VegasInfo.Vegas.Project.MediaPool)
                {
                    if ( m.IsValid() )
                    {
                        if ( m.IsOffline() )
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Returns an array of valid search paths
        /// </summary>
        public string[] SearchPaths
        {
            get
            {
                // Create arrayList of all the drives on this system
                ArrayList searchPaths = new ArrayList( Directory.GetLogicalDrives() );

                // Can't search USB floppy drives
                searchPaths.Remove( "A" + Path.VolumeSeparatorChar + Path.DirectorySeparatorChar );
                // Only the exact entries "A:\" and "B:\" are removed. ArrayList.Remove does
                // nothing when the item is absent, and all other drive letters stay in the list.
                searchPaths.Remove( "B" + Path.VolumeSeparatorChar + Path.DirectorySeparatorChar );

                return (string[])searchPaths.ToArray( typeof( string ) );
            }
        }

        #endregion

        /// <summary>
        /// Attempts to resolve all the offline media in the current project
        /// </summary>
        /// <param name="searchPaths">An array of paths to search for the files</param>
        /// <returns>Returns true if all media are resolved</returns>
        /// <remarks>
        /// Attempts to find a media file in this order:
        /// 1. searchPaths (all search paths searched)
        /// 2, The searchCache for the subfolder that contains that file, all subfolders in that cached path are searched
        /// 3. searchPaths (recursively)
        /// </remarks>
        public bool ResolveAllOfflineMedia(string[] searchPaths, bool saveProject)
        {
            // Remove unused media that obscures media offline
            VegasMedia.RemoveUnusedMedia();

            // Get an array of the media files in the project
            Media[] mediaFiles = VegasMedia.GetMediaFiles( true );
            
            // Search for and attempt to replace each media file if necessary
            string fixedPath;
            // A null result from SearchForFile leaves that media untouched, and the loop moves on
            // to the next file.
            foreach ( Media m in mediaFiles )
            {
                // If search is aborted then stop searching
                if ( stopRequested )
                {
                    break;
                }

                fixedPath = SearchForFile( m.FilePath, searchPaths );
                
                if ( fixedPath != null )
                {
                    ReplaceMediaFile( m.FilePath, fixedPath );
                }
            }

            // Return true if there's no more offline media
            if ( HasOfflineMedia )
            {
                // The whole pool is checked again rather than counting successes. Any media left
                // unresolved, including those skipped after a stop, make this false, and the
                // project is not saved.
                return false;
            }
            else
            {
                if ( saveProject )
                {
                    VegasInfo.Vegas.SaveProject();
                }
                return true;
            }
        }

        /// <summary>
        /// Replaces oldFile with newFile everywhere it exists in the current project
        /// </summary>
        /// <param name="oldFile">The media to replace</param>
        /// <param name="newFile">the file to replace it with</param>
        /// <returns>void</returns>
        public void ReplaceMediaFile( string oldFile, string newFile )
        {

            // The pool entry is found by the old path. After the replacement, the entry keyed by
            // vm.Media is removed, and UpdateUI refreshes the editor.
            VegasMedia vm = new VegasMedia( VegasInfo.Vegas.Project.MediaPool.Find( oldFile ) );
            vm.ReplaceWith( new Media( newFile ) );
            VegasInfo.Vegas.Project.MediaPool.Remove( vm.Media.KeyString );
            VegasInfo.Vegas.UpdateUI();
        }

        /// <summary>
        // Search for the media file in this order
        /// 1. searchPaths (all search paths searched)
        /// 2, The searchCache for the subfolder that contains that file, all subfolders in that cached path are searched
        /// 3. searchPaths (recursively)
        /// </summary>
        /// <param name="file"></param>
        /// <param name="searchRoots">An array of paths to search for the file</param>
        /// <returns>Returns full path of file found</returns>
        public string SearchForFile( string file, string[] searchRoots )
        {
            stopRequested = false;

            // Search non-recursively in each searchRoot
            foreach ( string searchRoot in searchRoots )
            {
                // The first pass only re-roots the stored path onto each search root and checks
                // that one file. No directory is listed, so this is the cheapest step.
                string searchFile = SwapRoot( file, searchRoot );
                if ( File.Exists( searchFile ) )
                {
                    return searchFile;
                }
            }

            string match = null;

            // See if cached path contains the file
            if ( searchCache.ContainsKey( Path.GetDirectoryName( file ) ) )
            {
                string cachedFolder = (string)searchCache[Path.GetDirectoryName( file )];
                match = FileUtilities.FindFirstFileMatch( cachedFolder, Path.GetFileName( file ), false );
                if ( match != null )
                {
                    return match;
                }
            }

            // Not in cached path so do full search
            match = FileUtilities.FindFirstFileMatch( searchRoots, Path.GetFileName( file ), true );
            // Only the first find per folder is cached. The ContainsKey guard matters because
            // Hashtable.Add throws on a duplicate key.
            if ( match != null && !searchCache.ContainsKey( Path.GetDirectoryName( file ) ) )
            {
                searchCache.Add( Path.GetDirectoryName( file ), Path.GetDirectoryName( match ) );
            }

            return match;
        }

        /// <summary>
        // Swaps oldRoot with newRoot in the path argument
        /// </summary>
        /// <param name="file">file argument containing oldRoot that needs to be swapped for newROot</param>
        /// <param name="newRoot">Path to swap into file argument</param>
        /// <returns>string containing file with newroot swapped for the oldroot</returns>
        private string SwapRoot(string file, string newRoot)
        {
            if (Path.IsPathRooted(file))
            {
                // full path was stored so return root swapped file
                string oldRoot = Path.GetPathRoot(file);
                // For example, "C:\media\a.avi" with newRoot "E:\" gives "E:\media\a.avi". A
                // relative path such as "media\a.avi" goes through the else branch and also
                // becomes "E:\media\a.avi".
                file = file.Replace(oldRoot, newRoot);
            }
            else
            {
                // relative path was stored so return combined path
                file = Path.Combine(newRoot, file);
            }

            return file;
        }

        /// <summary>
        /// Stops the search for offline file
        /// </summary>
        /// <returns></returns>
        public void Stop()
        {
            // The local flag is checked only between files, so FileUtilities is signalled as well.
            stopRequested = true;
            FileUtilities.Stop();
        }
    }
}

namespace QuanoDor.SoltaDor
{
    using System;
    using System.IO;
    using System.Data;
    using System.Collections;
    using System.Windows.Forms;
    using System.Threading;

    using Sony.Vegas;
    using QuanoDor.Controls;
    using QuanoDor.Controls.Diags;
    using QuanoDor.Controls.IO;

    /// <summary>
    /// Represents a queue of jobs
    /// </summary>
    public class JobQueue : IStop
    {
        /// <summary>
        /// Separates multiple values in the source and selection strings, e.g. "a.veg|b.veg".
        /// </summary>
        internal const string SEP_CHAR = "|";
        private const string DESCRIPTION = "Description";
        JobsDataSet jobsDataSet;
        bool shadowCopy = false;
        string jobsFile;

        #region PROPERTIES

        /// <summary>
        /// Gets the jobs data set
        /// </summary>
        public JobsDataSet JobsDataSet
        {
            get
            {
                return jobsDataSet;
            }
        }

        /// <summary>
        /// Gets or sets the flag whether to make shadow copies of vegas projects to the queue folder
        /// </summary>
        public bool ShadowCopy
        {
            get
            {
                return shadowCopy;
            }
            set
            {
                // Shadow copies live in the jobs file's folder. On a queue without a jobs file,
                // setting this leaves it false.
                shadowCopy = value && jobsFile != null;
            }
        }

        /// <summary>
        /// Gets the length of the queue
        /// </summary>
        public int QueueLength
        {
            get
            {
                lock (SyncRoot)
                {
                    return jobsDataSet.Jobs.Rows.Count;
                }
            }
        }

        /// <summary>
        /// Gets the path of jobs file
        /// </summary>
        public string JobsFile
        {
            get
            {
                return jobsFile;
            }
        }

        /// <summary>
        /// Gets the name of the table in the data set that holds the queue
        /// </summary>
        public string JobsTableName
        {
            get
            {
                return jobsDataSet.Jobs.TableName;
            }
        }

        /// <summary>
        /// Checks whether the jobs queue xml file is being watched
        /// </summary>
        public bool IsWatching
        {
            get
            {
                // A paused watcher (events disabled) reports false here even though it still
                // exists.
                return watcher != null && watcher.EnableRaisingEvents;
            }
        }

        /// <summary>
        /// Gets the object on which to sync methods
        /// </summary>
        public object SyncRoot
        {
            get
            {
                // Every lock in this class uses this object. Monitor locks are reentrant, so code
                // already holding it can still read QueueLength or call SaveQueue. External code
                // that locks it is serialised with queue edits.
                return jobsDataSet.Jobs.Rows.SyncRoot;
            }
        }

        #endregion
        #region CONSTRUCTOR

        /// <summary>
        /// Initializes an instance of JobQueue, stored in a file
        /// </summary>
        /// <param name="jobsFile">the file name in which to store the queue</param>
        public JobQueue( string jobsFile )
        {
            Tracer.Entering();

            jobsDataSet = new JobsDataSet();

            if ( jobsFile != null )
            {
                // Set jobs file and create it if it doesn't exist
                this.jobsFile = jobsFile;
                // Tags the JobGuid column with the key "HiddenColumn". The value is null, so only
                // the key is set. This happens only for file-backed queues.
                jobsDataSet.Jobs.JobGuidColumn.ExtendedProperties.Add( "HiddenColumn", null );
                // No handler can be attached yet, so the QueueChanged raised by the load or save
                // below reaches no one.
                if ( !File.Exists( jobsFile ) )
                {
                    // jobsFile must include a folder, because Path.GetDirectoryName returns an
                    // empty string for a bare file name and CreateDirectory rejects that. The
                    // first save writes an empty queue with its schema, so later reads with
                    // ReadSchema find one.
                    Directory.CreateDirectory( Path.GetDirectoryName( jobsFile ) );
                    SaveQueue();
                }
                else
                {
                    ReadQueue();
                }
            }

            // Subscribe events
            jobsDataSet.Jobs.RowDeleting += new DataRowChangeEventHandler( Jobs_RowDeleting );
            jobsDataSet.Jobs.RowDeleted += new DataRowChangeEventHandler( Jobs_RowDeleted );

            Tracer.Exiting();
        }

        /// <summary>
        /// Initializes an instance of JobQueue
        /// </summary>
        public JobQueue() : this( null ) { }

        #endregion

        /// <summary>
        /// Saves the queue to the data file
        /// </summary>
        internal void SaveQueue()
        {
            if ( jobsFile == null )
            {
                return;
            }

            Tracer.Entering();

            // Lock the jobdata set
            lock (SyncRoot)
            {
                // Pause watching
                if ( watcher != null )
                {
                    // Without the pause, this class's own WriteXml would raise the watcher's
                    // Changed event, and listeners would reload the file just written.
                    watcher.EnableRaisingEvents = false;
                }

                // Rows marked deleted stay in Rows until AcceptChanges, and Rows.Count includes
                // them. Committing first removes them, so QueueLength and index access match the
                // rows written.
                jobsDataSet.AcceptChanges();
                jobsDataSet.WriteXml( jobsFile, XmlWriteMode.WriteSchema );
                // Handlers run while SyncRoot is held and before watching resumes.
                OnQueueChanged( EventArgs.Empty );

                // Resume watching
                if ( watcher != null )
                {
                    watcher.EnableRaisingEvents = true;
                }
            }

            Tracer.Exiting();
        }

        /// <summary>
        /// Read a new queue from external file
        /// </summary>
        internal void ReadQueue()
        {
            if ( jobsFile == null )
            {
                return;
            }

            Tracer.Entering();

            lock (SyncRoot)
            {
                // The table is cleared first so the file replaces the queue rather than merging
                // into it.
                jobsDataSet.Clear();

                try
                {
                    // ReadSchema applies the schema stored in the file. A file in the older layout
                    // throws ConstraintException here, which sends it to migration.
                    jobsDataSet.ReadXml( jobsFile, XmlReadMode.ReadSchema );
                    OnQueueChanged( EventArgs.Empty );
                }
                catch ( ConstraintException )
                {
                    // Cleared again because ReadXml may have loaded some rows before throwing.
                    jobsDataSet.Clear();

                    // This will happen when he jobs file has the old schema
                    MigrateDataSet( jobsDataSet, jobsFile );

                    // Save the updated format
                    SaveQueue();

                    // Old dataset doesn't contain the Description column so just update
                    OnQueueChanged( EventArgs.Empty );
                }

            }

            Tracer.Exiting();
        }

        #region EVENT HANDLING

        /// <summary>
        /// Raised when a row is successfully added to the queue
        /// </summary>
        public event JobAddedEventHandler JobAdded;

        /// <summary>
        /// Raises the JobAdded event
        /// </summary>
        /// <param name="e">Event arguements</param>
        protected virtual void OnJobAdded(JobAddedEventArgs e)
        {
            // Raise the event to anyone listening for it
            if ( JobAdded != null )
            {
                JobAdded( this, e );
            }
        }

        /// <summary>
        /// Raised when the queue is changed regardless of the reason
        /// </summary>
        public event EventHandler QueueChanged;

        /// <summary>
        /// Raises the QueueChanged event
        /// </summary>
        /// <param name="e">Event arguements</param>
        protected virtual void OnQueueChanged(EventArgs e)
        {
            // Raise the event to anyone listening for it
            if ( QueueChanged != null )
            {
                QueueChanged( this, e );
            }
        }

        private void Jobs_RowDeleting( object sender, DataRowChangeEventArgs e )
        {
            // The shadow copy is removed here rather than in RowDeleted, because a deleted row's
            // Source and JobGuid can no longer be read.
            if ( !moving )
            {
                DeleteShadowCopy( (JobsDataSet.JobsRow)e.Row );
            }
        }

        private void Jobs_RowDeleted( object sender, DataRowChangeEventArgs e )
        {
            // Outside a batch, each deletion is saved at once. Inside a batch, EndEdit does the
            // save.
            if ( !beginEdit )
            {
                SaveQueue();
            }
        }

        #endregion

        #region Add Job

        /// <summary>
        /// Adds jobs to the queue based on settings from a preset
        /// </summary>
        /// <param name="row">The presetdata set row that contains the settings</param>
        public void AddJobPresetToQueue( PresetsDataSet.JobsRow row )
        {
            AddJobPresetToQueue( row.Source, row.SearchFolders, row.Output, row.ReplaceMode, row.Renderer, row.Selection, row.Leader, row.Trailer, row.Effects, row.IncludeMarkers, row.StretchVideo );
        }

        /// <summary>
        /// Adds jobs to the queue based on a multi-set of parameters
        /// </summary>
        /// <param name="source">May be comprised of multiple source files terminated with "|" and may include WildCards.</param>
        /// <param name="searchFolders">Search the folders for more source files</param>
        /// <param name="output">IManipulates the string before passing it to the renderer as an output file.</param>
        /// <param name="replaceMode">Indicates whether to overwrite this file if it already exits</param>
        /// <param name="renderer">May be comprised of multiple renderer/template pairs seperated by vertical bars</param>
        /// <param name="selection">May be comprised of multiple RenderRanges seperated by vertial bars</param>
        /// <param name="leader">The leader string</param>
        /// <param name="trailer">the trailer string</param>
        /// <param name="effects">The effects string</param>
        /// <param name="includeMarkers">Include the markers in this job</param>
        /// <param name="stretchVideo">Stretch the video to replace the full frame</param>
        public void AddJobPresetToQueue( string source, bool searchFolders, string output, string replaceMode, string renderer, string selection, string leader, string trailer, string effects, bool includeMarkers, bool stretchVideo )
        {
            // The job count is projects × render pairs × ranges, so 2 projects, 3 render pairs and
            // 2 ranges give 12 jobs. If every source entry is blank, no job is added, but EndEdit
            // still saves and GroupAdded is raised with a count of zero.
            string[] projects = GetSourceFiles( source, searchFolders );
            string[] ranges = GetSelections( selection );
            ArrayList expandedRenderArray = RenderPicker.ParseText( renderer );

            Tracer.WriteLine( "Start adding " + ( projects.Length * ranges.Length ) + " jobs" );
            int addCount = 0;
            // Opens a batch so AddJob skips its per-row save. EndEdit writes once, at the end or
            // on stop.
            BeginEdit();
            // Reset before the loop, so a Stop that arrives before this method starts is
            // discarded.
            stop = false;
            foreach ( string project in projects )
            {
                // iterate through the rendererarray
                foreach ( RenderPicker.Render render in expandedRenderArray )
                {
                    // for each combination of project and selection add a job
                    foreach ( string range in ranges )
                    {
                        JobsDataSet.JobsRow job;
                        lock (SyncRoot)
                        {
                            // The range is trimmed, so " Intro " is stored as "Intro".
                            job = AddJob( project, output, replaceMode, render.Renderer, render.Template, range.Trim(), includeMarkers, stretchVideo, leader, trailer, effects );

                            // If job was successfully added then add it to the listview
                            if ( job != null )
                            {
                                addCount++;
                            }
                        }

                        // Allow job list to updte
                        Application.DoEvents();

                        // If bucket is stopped then stop trying all jobs
                        if ( stop )
                        {
                            EndEdit();
                            Tracer.WriteLine( "Stop requested, added " + addCount + " jobs to queue" );
                            OnJobAdded( new JobAddedEventArgs( addCount, JobAddedAction.GroupAborted ) );
                            return;
                        }
                    }
                }
            }
            EndEdit();

            Tracer.WriteLine( "Finished adding " + addCount + " jobs" );
            OnJobAdded( new JobAddedEventArgs( addCount, JobAddedAction.GroupAdded ) );
        }

        private string[] GetSelections(string data)
        {
            // Empty elements are kept. An empty selection gives one empty range, and "a||b" gives
            // three ranges, so each project and render pair still gets at least one job.
            return data.Split( SEP_CHAR.ToCharArray() );
        }

        private string[] GetSourceFiles(string data, bool searchSubfolders)
        {

            // Split source into an array by the sep charactor
            string[] sources = data.Split( SEP_CHAR.ToCharArray() );
            ArrayList sourceArray = new ArrayList();

            // Add each item in the array to the bucket
            foreach ( string source in sources )
            {
                // Blank entries are skipped, so "a.veg||b.veg|" yields two sources.
                if ( !String.Empty.Equals( source.Trim() ) )
                {

                    // look for wildcard
                    if ( WildCardPath.HasWildCard( source ) )
                    {
                        // replace folder with all subfolders if requested
                        string file = Path.GetFileName( source );
                        string folder = Path.GetDirectoryName( source );

                        sourceArray.AddRange( FileUtilities.FindAllFileMatch( folder, file, searchSubfolders ) );
                    }
                    else
                    {
                        // Added as given, without checking that the file exists.
                        sourceArray.Add( source.Trim() );
                    }
                }
            }

            return (string[])sourceArray.ToArray(typeof(string));
        }


        /// <summary>
        /// Stops adding jobs to queue in case it is running
        /// </summary>
        public void Stop()
        {
            // Only AddJobPresetToQueue reads this flag, and only after each job is added.
            stop = true;
        }


        bool stop;

        /// <summary>
        /// While true, AddJob, InsertJob, UpdateJob and row deletions skip SaveQueue. Calls do not
        /// nest: a single EndEdit ends any number of BeginEdit calls.
        /// </summary>
        bool beginEdit;

        /// <summary>
        /// Notifies that a series of jobs will be added and that save should not be run after each one
        /// </summary>
        public void BeginEdit()
        {
            beginEdit = true;
        }

        /// <summary>
        /// Notifies that job adding is done and saves the queue
        /// </summary>
        public void EndEdit()
        {
            beginEdit = false;
            SaveQueue();
        }

        /// <summary>
        /// Adds a job to the job queue
        /// </summary>
        /// <param name="source">Project file path</param>
        /// <param name="output">Output file path</param>
        /// <param name="replaceMode">Whether to overwrite output file</param>
        /// <param name="renderer">Renderer name</param>
        /// <param name="template">Render template name</param>
        /// <param name="selection">Range to render</param>
        /// <param name="includeMarkers">Indicates wheter to include markers that are enabled</param>
        /// <param name="stretchVideo">Whether to stretch video when rendering at a differnt aspect ratio</param>
        /// <param name="leader">Leader string containing type and length</param>
        /// <param name="trailer">Trailer string containing type and length</param>
        /// <param name="effects">Effects string containing the filter name</param>
        /// <returns>The job row that was added</returns>
        public JobsDataSet.JobsRow AddJob( string source, string output,  string replaceMode,
            string renderer, string template, string selection, bool includeMarkers, bool stretchVideo,
            string leader, string trailer, string effects )
        {
            Tracer.Entering();

            string jobGuid = Guid.NewGuid().ToString();

            JobsDataSet.JobsRow row;
            lock ( SyncRoot )
            {
                // AddJobsRow takes leader, trailer and effects before includeMarkers and
                // stretchVideo, unlike this method. The row must carry its GUID before
                // ShadowCopyFile, which names the copy after it.
                row = jobsDataSet.Jobs.AddJobsRow( source, output, replaceMode, renderer, template,
                    selection, leader, trailer, effects, includeMarkers, stretchVideo, jobGuid );
            }

            // Copy the veg file to the queue
            ShadowCopyFile( row );

            // Save the queue unless we're in edit mode
            if ( !beginEdit )
            {
                SaveQueue();
            }

            // Fires once per row, even inside a batch, in addition to the group event raised by
            // AddJobPresetToQueue.
            OnJobAdded( new JobAddedEventArgs( row ) );
            Tracer.Exiting();
            return row;
        }

        /// <summary>
        /// Adds a job to the job queue
        /// </summary>
        /// <param name="job">Job row objects bound to an object array where:
        /// [0] = Description - descriptive name
        /// [1] = Source - project file path
        /// [2] = Output - output folder path
        /// [3] = ReplaceMode - How to handle overwrite of output file
        /// [4] = Renderer - render plug-in name
        /// [5] = Template - render template name
        /// [6] = Selection - range to render
        /// [7] = Leader - leader string
        /// [8] = Trailer - trailer string
        /// [9] = Effects - effects string
        /// [10] = IncludeMarkers - render markers that are enabled
        /// [11] = Stretch - aspect ratio correct
        /// [12] = JobGuid - unique job identifier
        ///</param>
        public void AddJob( object[] job )
        {
            Tracer.Entering();
            JobsDataSet.JobsRow row;

            lock ( SyncRoot )
            {
                // The last element is the GUID, and an empty string gets a fresh one. A null last
                // element throws here.
                if ( job[job.Length - 1].Equals( String.Empty ) )
                {
                    // If no jobguid specified then provide one
                    job[job.Length - 1] = Guid.NewGuid().ToString();
                }

                // Add the job
                try
                {
                    // The array must follow the column order listed above. A duplicate GUID
                    // violates the unique constraint and is retried once with a new GUID.
                    row = (JobsDataSet.JobsRow)jobsDataSet.Jobs.Rows.Add( job );
                }
                catch ( ConstraintException )
                {
                    // The jobguid already exists so generate a new one
                    job[job.Length - 1] = Guid.NewGuid().ToString();
                    row = (JobsDataSet.JobsRow)jobsDataSet.Jobs.Rows.Add( job );
                }
            }

            // Copy the veg file to the queue
            ShadowCopyFile( row );

            // Save the queue unless we're in edit mode
            if ( !beginEdit )
            {
                SaveQueue();
            }

            OnJobAdded( new JobAddedEventArgs( row ) );
            Tracer.Exiting();
        }

        /// <summary>
        /// Inserts a job into the job array
        /// </summary>
        /// <param name="index">index of where to insert the new job</param>
        /// <param name="job"></param>
        public void InsertJob( int index, object[] job )
        {
            Tracer.Entering();

            JobsDataSet.JobsRow row = jobsDataSet.Jobs.NewJobsRow();

            lock ( SyncRoot )
            {
                // If index is out of range the just insert at the end of the queue
                if ( index > QueueLength || index < 0 )
                {
                    index = QueueLength;
                }

                // Add the job
                try
                {
                    // Add the job
                    row.ItemArray = job;
                    jobsDataSet.Jobs.Rows.InsertAt( row, index );
                }
                catch ( ConstraintException )
                {
                    // The jobguid already exists so generate a new one
                    row.JobGuid = Guid.NewGuid().ToString();
                    jobsDataSet.Jobs.Rows.InsertAt( row, index );
                }
            }

            // Copy the veg file to the queue
            ShadowCopyFile( row );

            // Save the queue unless we're in edit mode
            if ( !beginEdit )
            {
                SaveQueue();
            }

            OnJobAdded( new JobAddedEventArgs( row ) );
            Tracer.Exiting();
        }

        /// <summary>
        /// Updates a job according to new parameters
        /// </summary>
        /// <param name="row">Existing job row</param>
        /// <param name="source">Project file path</param>
        /// <param name="output">Output file path</param>
        /// <param name="replaceMode">Whether to overwrite an existing output file</param>
        /// <param name="renderer">Renderer name</param>
        /// <param name="template">Template name</param>
        /// <param name="selection">Range to render</param>
        /// <param name="includeMarkers">Whether to include markers that are enabled</param>
        /// <param name="stretchVideo">Whether to stretch video to retain aspect ratio</param>
        /// <param name="leader">Leader string containing type and length</param>
        /// <param name="trailer">Trailer string containing type and length</param>
        /// <param name="effects">Effects string containing the filter name</param>
        public void UpdateJob( JobsDataSet.JobsRow row, string source, string output, string replaceMode,
            string renderer, string template, string selection, bool includeMarkers, bool stretchVideo,
            string leader, string trailer, string effects )
        {
            Tracer.Entering();
            
            // Determine whether a new shopy copy will need to be made
            bool needsCopy = false;
            // The copy's name is built from Source and JobGuid, so the old copy is deleted while
            // the row still holds the old Source. Changing only other fields keeps the existing
            // copy.
            if ( !row.Source.Equals( source ) )
            {
                // We'll need to delete the old veg file
                DeleteShadowCopy( row );
                needsCopy = true;
            }

            // Lock the jobs queue
            lock ( SyncRoot )
            {
                // Set the modified properties
                row.BeginEdit();
                row.Source = source;
                row.Output = output;
                row.ReplaceMode = replaceMode;
                row.Renderer = renderer;
                row.Template = template;
                row.Selection = selection;
                row.IncludeMarkers = includeMarkers;
                row.StretchVideo = stretchVideo;
                row.Leader = leader;
                row.Trailer = trailer;
                row.Effects = effects;
                row.EndEdit();
            }

            // Copy the veg file to the queue
            if ( needsCopy )
            {
                // Copied after the new Source is stored, so the path reflects it.
                ShadowCopyFile( row );
            }

            // Save the queue unless we're in edit mode
            if ( !beginEdit )
            {
                SaveQueue();
            }

            Tracer.Exiting();
        }

        #endregion

        #region Get/Restore Job

        /// <summary>
        /// Gets the first job in the list and deletes it from the queue
        /// </summary>
        /// <returns>First job in the queue, null if queue is empty</returns>
        /// <remarks>
        /// This also removes the job from the queue
        /// </remarks>
        internal JobsDataSet.JobsRow GetNextJob()
        {
            Tracer.Entering();
            JobsDataSet.JobsRow row = null;

            lock ( SyncRoot )
            {
                // On an empty queue this returns null, but the queue is still saved.
                if ( QueueLength > 0 )
                {
                    JobsDataSet.JobsRow firstRow = jobsDataSet.Jobs[0];

                    // The caller gets a detached copy because the row's values become unreadable
                    // after Delete. The undo copy is a separate object, so restoring it never
                    // attaches the caller's row to the table.
                    row = CopyJob( firstRow );

                    // Set this as the last job removed
                    // allow only one step to be undone
                    lastJobRemoved = CopyJob( firstRow );
                    // Raises Jobs_RowDeleting, which removes this job's shadow copy file, and
                    // Jobs_RowDeleted, which saves outside a batch.
                    firstRow.Delete();
                }
                SaveQueue();
            }
            Tracer.Exiting();
            return row;
        }

        /// <summary>
        /// The last job that was removed from the queue
        /// </summary>
        private JobsDataSet.JobsRow lastJobRemoved;

        /// <summary>
        /// Restores the last job that was removed from te queue
        /// </summary>
        /// <remarks>
        /// Only the last job gets restored.
        /// </remarks>
        internal void RestoreJob()
        {
            // The restored row is the object held in lastJobRemoved, so it is cleared once restored.
            // The shadow copy removed when the job was taken is not recreated.
            if ( lastJobRemoved != null )
            {
                lock ( SyncRoot )
                {
                    try
                    {
                        // Goes back to the front, where GetNextJob took it from.
                        jobsDataSet.Jobs.Rows.InsertAt( lastJobRemoved, 0 );
                    }
                    catch ( ConstraintException )
                    {
                        // The jobguid already exists so generate a new one
                        lastJobRemoved.JobGuid = Guid.NewGuid().ToString();
                        jobsDataSet.Jobs.Rows.InsertAt( lastJobRemoved, 0 );
                    }
                    lastJobRemoved = null;
                }
                SaveQueue();
            }
        }

        #endregion

        #region REMOVE JOB

        /// <summary>
        /// Creates a new detached row with the same values
        /// </summary>
        /// <param name="job">The row to copy</param>
        /// <returns>The copy of the row</returns>
        internal JobsDataSet.JobsRow CopyJob(JobsDataSet.JobsRow job)
        {
            // The copy is detached and keeps the same JobGuid. Inserting it while the original is
            // still live hits the unique constraint, which the callers handle by assigning a new
            // GUID.
            JobsDataSet.JobsRow newJob = jobsDataSet.Jobs.NewJobsRow();
            newJob.ItemArray = job.ItemArray;

            return newJob;
        }

        /// <summary>
        /// Remove job at given row
        /// </summary>
        /// <param name="row">The row in the data set</param>
        public void RemoveJob( DataRow row )
        {
            Tracer.Entering();
            lock ( SyncRoot )
            {
                // Raises Jobs_RowDeleting, which deletes the shadow copy, and Jobs_RowDeleted,
                // which saves unless a batch is open.
                row.Delete();
            }
            Tracer.Exiting();
        }

        #endregion

        #region MOVE JOB

        /// <summary>
        /// While true, deleting a row keeps its shadow copy, which the moved job goes on using.
        /// </summary>
        bool moving;

        /// <summary>
        /// Moves job to new position
        /// </summary>
        /// <param name="job">Job to be moved</param>
        /// <param name="newIndex">Desired index of job</param>
        internal void MoveJob( JobsDataSet.JobsRow job, int newIndex )
        {
            Tracer.Entering();
            JobsDataSet.JobsRow newJob;
            lock ( SyncRoot )
            {
                // If index is out of range the just insert at the end of the queue
                if ( newIndex > QueueLength || newIndex < 0 )
                {
                    newIndex = QueueLength;
                }

                // If it's not the same job, it needs to be moved
                if ( newIndex == QueueLength || !job.JobGuid.Equals( jobsDataSet.Jobs[newIndex].JobGuid ) )
                {
                    // We can't actually move rows, just copy the job to a
                    // new row and then delete the old one
                    newJob = jobsDataSet.Jobs.NewJobsRow();
                    newJob.ItemArray = job.ItemArray;
                    // Copied so a row error set on the job survives the move.
                    newJob.RowError = job.RowError;
                    // Deleting first frees the GUID for the copy under the unique constraint. The
                    // delete also raises both row handlers: the shadow copy named after this GUID
                    // is kept for the copy and, outside a batch, the queue is saved before the insert.
                    moving = true;
                    job.Delete();
                    moving = false;
                    jobsDataSet.Jobs.Rows.InsertAt( newJob, newIndex );
                    SaveQueue();
                }
            }
            Tracer.Exiting();
        }

        #endregion

        #region GET JOB

        /// <summary>
        /// Gets the job at a specified index from the queue
        /// </summary>
        /// <param name="index">Index of the row containing the desired job</param>
        /// <returns>A datarow if found, otherwise null</returns>
        /// <remarks>
        /// This does not modify the queue
        /// </remarks>
        internal JobsDataSet.JobsRow GetJob( int index )
        {
            // Out-of-range indexes return null instead of throwing.
            if ( index >= 0 && index < QueueLength )
            {
                return jobsDataSet.Jobs[index];
            }
            return null;
        }

        #endregion

        #region SHADOW COPY
        private void ShadowCopyFile( JobsDataSet.JobsRow row )
        {
            if (shadowCopy)
            {
                // Copy the project to a new filepath
                string destPath = GetShadowCopyPath(row);


                // check to see if there's anything in the source and there is a file ok to copy
                if ( !String.Empty.Equals( row.Source ) && String.Compare( Path.GetExtension( row.Source ), ".veg", true ) == 0 && File.Exists( row.Source ) )
                {
                    File.Copy( row.Source, destPath );
                }
            }
        }
        internal void DeleteShadowCopy( JobsDataSet.JobsRow row )
        {
            string destPath = GetShadowCopyPath( row );

            // Also reached for rows that never had a copy, where the existence check makes it do
            // nothing.
            if ( File.Exists( destPath ) )
            {
                File.Delete( destPath );
            }
        }

        internal string GetSourceFilePath( JobsDataSet.JobsRow row )
        {
            lock ( SyncRoot )
            {
                // Try assuming the shadowcopy exists
                string shadowCopyFile = GetShadowCopyPath( row );
                // Prefers the shadow copy, so a job uses the project as copied when it was queued
                // or its source changed, not later edits to the original.
                if ( File.Exists( shadowCopyFile ) )
                {
                    return shadowCopyFile;
                }

                // shadow copy doesn't exists so return original source file
                return row.Source;
            }
        }

        private string GetShadowCopyPath(JobsDataSet.JobsRow row)
        {
            lock ( SyncRoot )
            {
                return GetProjectFilePath( row.Source, row.JobGuid );
            }
        }

        private string GetProjectFilePath(string source, string jobGuid)
        {
            if ( jobsFile == null )
            {
                return String.Empty;
            }
            // For example, jobs file "D:\q\jobs.xml", source "C:\p\intro.veg" and GUID g give
            // "D:\q\intro[g].veg". All copies share the jobs file's folder, and the GUID keeps
            // same-named projects apart.
            return Path.GetDirectoryName(jobsFile)
                + Path.DirectorySeparatorChar
                + Path.GetFileNameWithoutExtension( source )
                + "[" + jobGuid + "]"
                + Path.GetExtension(source);
        }

        #endregion

        #region WATCH FILE
        /// <summary>
        /// Starts watching the job file for updates by outside processes
        /// </summary>
        public void StartWatching()
        {
            Tracer.Entering();
            if ( watcher == null && jobsFile != null )
            {
                // Watch the file
                string fileFolder = Path.GetDirectoryName( jobsFile );
                string fileName = Path.GetFileName( jobsFile );
                watcher = new FileSystemWatcher( fileFolder, fileName );

                // Only last-write changes to this one file raise events.
                watcher.NotifyFilter = NotifyFilters.LastWrite;
                watcher.Changed += new FileSystemEventHandler( JobsFileChanged );

                // Begin watching
                watcher.EnableRaisingEvents = true;
            }

            Tracer.Exiting();
        }

        /// <summary>
        /// Stops watching the job file for updates by outside processes
        /// </summary>
        public void StopWatching()
        {
            if ( watcher != null )
            {
                watcher.EnableRaisingEvents = false;
                watcher.Dispose();
                watcher = null;
            }
        }

        /// <summary>
        /// Temporarily pause watching the job file for updates by outside processes
        /// </summary>
        public void PauseWatching()
        {
            if ( watcher != null )
            {
                watcher.EnableRaisingEvents = false;
            }
        }

        /// <summary>
        /// Temporarily resumes watching the job file for updates by outside processes
        /// </summary>
        public void ResumeWatching()
        {
            if ( watcher != null )
            {
                watcher.EnableRaisingEvents = true;
            }
        }

        FileSystemWatcher watcher;

        void JobsFileChanged( object sender, FileSystemEventArgs e)
        {
            // Events are disabled during handling, so the burst of notifications a single write
            // tends to produce is not handled again. The sleep gives the writer a second to
            // finish. This runs on a thread-pool thread, so Changed handlers are not on the UI
            // thread, and StopWatching may end this watcher during the sleep.
            FileSystemWatcher changedWatcher = (FileSystemWatcher)sender;
            changedWatcher.EnableRaisingEvents = false;

            Thread.Sleep( 1000 );
            Tracer.WriteLine( "OnChanged: Jobs File last written date: " + File.GetLastWriteTime(jobsFile));

            OnChanged( e );
            if ( watcher == changedWatcher )
            {
                changedWatcher.EnableRaisingEvents = true;
            }
        }

        /// <summary>
        /// Occurs when the jobs file changes
        /// </summary>
        public event FileSystemEventHandler Changed;

        /// <summary>
        /// Raises the Changed event
        /// </summary>
        /// <param name="e">Event arguements</param>
        protected virtual void OnChanged(FileSystemEventArgs e)
        {
            // Raise the event to anyone listening for it
            if ( Changed != null )
            {
                Changed( this, e );
            }
        }
        #endregion

        #region OBSOLETE CODE

        /// <summary>
        /// Reads the contents of xml file into old jobs table
        /// </summary>
        /// <param name="jobsDataSet">The data set to receive the migrated jobs</param>
        /// <param name="file">A valid job file path</param>
        /// <remarks>
        /// This is called when it is detected that the schemas in the current
        /// jobsFile and the existing one do not match.  These are the two previous versions
        /// of JobsDataSet that used ProjectFile instead of Source.
        /// </remarks>
        public void MigrateDataSet( JobsDataSet jobsDataSet, string file )
        {
            Tracer.WriteLine( "Migrating dataset from file: " + file );

            DataSet ds = new DataSet();
            try 
            {
                ds.ReadXml( file, XmlReadMode.ReadSchema );
            }
            catch ( IOException )
            {
                // An unreadable file is passed on, so ReadQueue does not save an empty queue over it
                throw;
            }
            DataTable dt = ds.Tables["Jobs"];

            // If we have unread data, move it to the new tables
            foreach (DataRow srcRow in dt.Rows)
            {
                JobsDataSet.JobsRow row = jobsDataSet.Jobs.NewJobsRow();
                // Old columns are mapped to new ones: ProjectFile to Source, OutputFile to Output,
                // SelectionName to Selection.
                row.Source = (string)srcRow["ProjectFile"];
                row.Output = (string)srcRow["OutputFile"];
                row.Renderer = (string)srcRow["Renderer"];
                row.Template = (string)srcRow["Template"];
                row.Selection = (string)srcRow["SelectionName"];
                row.IncludeMarkers = (bool)srcRow["IncludeMarkers"];
                row.StretchVideo = (bool)srcRow["StretchVideo"];
                if ( (bool)srcRow["InsertLeader"])
                {
                    // For example, a LeaderLength of "5" gives "Sony Solid Color<Black> | 5.0".
                    // The trailer below copies the leader, so it is empty whenever the leader is.
                    row.Leader = "Sony Solid Color<Black> | "+(string)srcRow["LeaderLength"]+".0";
                }
                else
                {
                    row.Leader = "";
                }
                row.Trailer = row.Leader;
                row.ReplaceMode = "Replace";
                row.Effects = "";
                // The old GUIDs are kept, so existing shadow copies named after them still match.
                row.JobGuid = (string)srcRow["JobGuid"];

                lock ( SyncRoot )
                {
                    jobsDataSet.Jobs.AddJobsRow( row );
                }
            }
        }

        #endregion

    }
}

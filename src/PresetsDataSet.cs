/*
 * Describes job presets as a DataSet whose Jobs table has the jobs file's columns minus
 * Description, Template and JobGuid, plus a SearchFolders flag. Its JobsRow is read through
 * properties only. No add or new-row helper is defined, so rows get in by the DataSet's own means,
 * such as reading XML or Rows.Add.
 */
namespace QuanoDor.SoltaDor
{
    using System;
    using System.Data;

    /// <summary>
    /// Typed data set of job presets: each Jobs row expands into jobs through
    /// JobQueue.AddJobPresetToQueue
    /// </summary>
    public class PresetsDataSet : DataSet
    {
        private JobsDataTable jobs = new JobsDataTable();

        public PresetsDataSet()
        {
            DataSetName = "PresetsDataSet";
            Tables.Add( jobs );
        }

        public JobsDataTable Jobs
        {
            get { return jobs; }
        }

        public class JobsDataTable : DataTable
        {
            public JobsDataTable() : base( "Jobs" )
            {
                // Unlike the jobs table, Source here may be null and no column is unique, so
                // presets are not checked for these when loaded.
                Columns.Add( "Source", typeof( string ) );
                Columns.Add( "SearchFolders", typeof( bool ) );
                foreach ( string name in new string[] { "Output", "ReplaceMode", "Renderer", "Selection", "Leader", "Trailer", "Effects" } )
                {
                    Columns.Add( name, typeof( string ) );
                }
                Columns.Add( "IncludeMarkers", typeof( bool ) );
                Columns.Add( "StretchVideo", typeof( bool ) );
            }

            /// <summary>
            /// Together with NewRowFromBuilder, this makes every row in the table a JobsRow.
            /// </summary>
            protected override Type GetRowType()
            {
                return typeof( JobsRow );
            }

            protected override DataRow NewRowFromBuilder( DataRowBuilder builder )
            {
                return new JobsRow( builder );
            }
        }

        public class JobsRow : DataRow
        {
            internal JobsRow( DataRowBuilder builder ) : base( builder )
            {
            }

            /// <summary>
            /// Getters cast directly, so reading a column a preset left empty throws
            /// InvalidCastException; there are no setters.
            /// </summary>
            public string Source { get { return (string)this["Source"]; } }
            public bool SearchFolders { get { return (bool)this["SearchFolders"]; } }
            public string Output { get { return (string)this["Output"]; } }
            public string ReplaceMode { get { return (string)this["ReplaceMode"]; } }
            public string Renderer { get { return (string)this["Renderer"]; } }
            public string Selection { get { return (string)this["Selection"]; } }
            public string Leader { get { return (string)this["Leader"]; } }
            public string Trailer { get { return (string)this["Trailer"]; } }
            public string Effects { get { return (string)this["Effects"]; } }
            public bool IncludeMarkers { get { return (bool)this["IncludeMarkers"]; } }
            public bool StretchVideo { get { return (bool)this["StretchVideo"]; } }
        }
    }
}

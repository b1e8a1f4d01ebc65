/*
 * Describes the jobs file as a DataSet with one table, Jobs, whose string, bool and key columns
 * are fixed in the table constructor. JobsRow exposes each column as a typed property. The
 * GetRowType and NewRowFromBuilder overrides make every new row a JobsRow, which is what lets the
 * casts in the indexer and in NewJobsRow succeed. Rows come either from NewJobsRow, filled and
 * passed to AddJobsRow, or from the long AddJobsRow overload, which fills every column by
 * position.
 */
namespace QuanoDor.SoltaDor
{
    using System;
    using System.Data;

    /// <summary>
    /// Typed data set of the jobs file: one Jobs row for each render job
    /// </summary>
    public class JobsDataSet : DataSet
    {
        private JobsDataTable jobs = new JobsDataTable();

        public JobsDataSet()
        {
            DataSetName = "JobsDataSet";
            Tables.Add( jobs );
        }

        public JobsDataTable Jobs
        {
            get { return jobs; }
        }

        public class JobsDataTable : DataTable
        {
            /// <summary>
            /// Source may not be null, so reading a jobs file of the old layout (ProjectFile in its
            /// place) fails with a ConstraintException
            /// </summary>
            public JobsDataTable() : base( "Jobs" )
            {
                // Column order matters, because the long AddJobsRow fills ItemArray by position,
                // starting with Description.
                foreach ( string name in new string[] { "Description", "Source", "Output", "ReplaceMode", "Renderer", "Template", "Selection", "Leader", "Trailer", "Effects" } )
                {
                    Columns.Add( name, typeof( string ) );
                }
                Columns.Add( "IncludeMarkers", typeof( bool ) );
                Columns.Add( "StretchVideo", typeof( bool ) );
                // Unique, so adding a row whose JobGuid repeats an existing one throws a
                // ConstraintException.
                Columns.Add( "JobGuid", typeof( string ) ).Unique = true;
                Columns["Source"].AllowDBNull = false;
            }

            public DataColumn JobGuidColumn
            {
                get { return Columns["JobGuid"]; }
            }

            /// <summary>
            /// This cast holds because NewRowFromBuilder creates every row as a JobsRow.
            /// </summary>
            public JobsRow this[int index]
            {
                get { return (JobsRow)Rows[index]; }
            }

            public JobsRow NewJobsRow()
            {
                return (JobsRow)NewRow();
            }

            public void AddJobsRow( JobsRow row )
            {
                Rows.Add( row );
            }

            public JobsRow AddJobsRow( string source, string output, string replaceMode, string renderer, string template,
                string selection, string leader, string trailer, string effects, bool includeMarkers, bool stretchVideo, string jobGuid )
            {
                JobsRow row = NewJobsRow();
                // Description is left null, and the twelve arguments fill the other twelve columns
                // in declaration order. For example, jobGuid lands in JobGuid, the thirteenth
                // column.
                row.ItemArray = new object[] { null, source, output, replaceMode, renderer, template, selection,
                    leader, trailer, effects, includeMarkers, stretchVideo, jobGuid };
                // Rows.Add checks the constraints, so a null source or a repeated guid throws and
                // the row is not added.
                Rows.Add( row );
                return row;
            }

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
            /// Getters cast straight from the column, so reading one that holds DBNull, such as an
            /// unset Output, throws InvalidCastException. Only Source is kept non-null by the
            /// table.
            /// </summary>
            public string Source { get { return (string)this["Source"]; } set { this["Source"] = value; } }
            public string Output { get { return (string)this["Output"]; } set { this["Output"] = value; } }
            public string ReplaceMode { get { return (string)this["ReplaceMode"]; } set { this["ReplaceMode"] = value; } }
            public string Renderer { get { return (string)this["Renderer"]; } set { this["Renderer"] = value; } }
            public string Template { get { return (string)this["Template"]; } set { this["Template"] = value; } }
            public string Selection { get { return (string)this["Selection"]; } set { this["Selection"] = value; } }
            public string Leader { get { return (string)this["Leader"]; } set { this["Leader"] = value; } }
            public string Trailer { get { return (string)this["Trailer"]; } set { this["Trailer"] = value; } }
            public string Effects { get { return (string)this["Effects"]; } set { this["Effects"] = value; } }
            /// <summary>
            /// The bool getters likewise throw when the row was added without that flag set.
            /// </summary>
            public bool IncludeMarkers { get { return (bool)this["IncludeMarkers"]; } set { this["IncludeMarkers"] = value; } }
            public bool StretchVideo { get { return (bool)this["StretchVideo"]; } set { this["StretchVideo"] = value; } }
            public string JobGuid { get { return (string)this["JobGuid"]; } set { this["JobGuid"] = value; } }
        }
    }
}

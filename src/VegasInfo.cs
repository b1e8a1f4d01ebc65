namespace QuanoDor.SoltaDor
{
    using Sony.Vegas;
    using QuanoDor.Controls.Diags;

    /// <summary>
    /// Provides singletons for access to vegas and project info
    /// </summary>
    /// <remarks>
    /// This provides surrogates for Vegas and its projectInfo.  This is necessary because
    /// these objects get recreated when the project properties are changed.
    /// </remarks>
    public class VegasInfo
    {
        /// <summary>
        /// Contains the data for a VEGAS script project
        /// </summary>
        private static Sony.Vegas.Vegas vegas; 

        /// <summary>
        /// The fully qualified name of the vegas script file
        /// </summary>
        /// <remarks>
        /// Note that scriptFile can be null when a new project is created and the script
        /// is not running.
        /// </remarks>
        private static string scriptFile;

        /// <summary>
        /// Provides keyed access to many of the project properties
        /// </summary>
        private static ProjectInfo projectInfo;

        /// <summary>
        /// Create the VegasInfo singletons for Vegas, scriptFile, and projectInfo
        /// </summary>
        /// <param name="vegas">the vegas application data object</param>
        /// <param name="scriptFile">The path the vegas scrip file</param>
        public VegasInfo(Sony.Vegas.Vegas vegas, string scriptFile)
        {
            // The fields are static, so every construction replaces the values all callers see
            // through the static properties. The instance itself holds no state and may be
            // discarded at once.
            VegasInfo.vegas = vegas;
            VegasInfo.scriptFile = scriptFile;
        }


        #region properties
        
        /// <summary>
        /// Gets a reference to the single vegas object instance
        /// </summary>
        /// <value>
        /// Returns a reference to the vegas instance
        /// </value>
        /// <remarks>
        /// This private vegas object is initialized by the constructor from the object
        /// passed in by the ctor.   
        /// </remarks>
        public static Sony.Vegas.Vegas Vegas
        {
            // Null until a VegasInfo has been constructed. OfflineRelink and other callers read it
            // without checking.
            get 
            {
                return vegas;
            }
        }

        /// <summary>
        /// Gets the qualified script file name
        /// </summary>
        /// <value>
        /// returns path to the vegas script file
        /// </value>
        /// <remarks>
        /// This private script file name is initialized by the constructor from the value
        /// passed in by the ctor.   
        /// </remarks>
        public static string ScriptFile
        {
            get
            {
                return scriptFile;
            }
        }


        /// <summary>
        /// Gets a reference to the single ProjectInfo object instance
        /// </summary>
        /// <value>
        /// Returns a reference to the ProjectInfo instance
        /// </value>
        /// <remarks>
        /// This private ProjectInfo object is created on first access.   
        /// </remarks>
        public static ProjectInfo ProjectInfo
        {
            get 
            {
                // Built on first access and then kept for the life of the process. Constructing
                // another VegasInfo does not reset it, so the same instance is returned
                // afterwards.
                if ( projectInfo == null)
                {
                    projectInfo = new ProjectInfo();
                }
                return projectInfo;
            }
        }

        #endregion
            }
}

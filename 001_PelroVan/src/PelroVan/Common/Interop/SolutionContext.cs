namespace Pelrovan.Common.Interop
{
    /// <summary>
    /// Carries context regarding the solution that is used
    /// </summary>
    public sealed class SolutionContext
    {
        #region Private Variables


        string _solutionDatabase;
        string _sqlServerInstance;
        string _solutionId;
        #endregion

        #region Properties

        /// <summary>
        /// The SQL database in which the solution resides
        /// </summary>
        public string SolutionDatabase { get { return _solutionDatabase; } set { _solutionDatabase = value; } }

        /// <summary>
        /// The SQL server instance in which the solution resides
        /// </summary>
        public string SqlServerInstance { get { return _sqlServerInstance; } set { _sqlServerInstance = value; } }

        /// <summary>
        /// The Id of the solution
        /// </summary>
        public string SolutionId { get { return _solutionId; } set { _solutionId = value; } }

        #endregion

        #region Contructors


        /// <summary>
        /// Create a solution context
        /// </summary>
        public SolutionContext(string sqlServerInstance, string solutionDatabase, string solutionId)
        {
            _sqlServerInstance = sqlServerInstance;
            _solutionDatabase = solutionDatabase;
            _solutionId = solutionId;
        }


        #endregion
    }
}

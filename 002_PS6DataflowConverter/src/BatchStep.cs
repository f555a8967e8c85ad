/*
 * Holds one batch step row and builds SQL text for queries on such rows. Fill reads a
 * SqlDataReader by column position, so the select must list columns in the order GetColumns
 * returns them. NewBatchStep takes the replacement type and expression stored on a BatchStep,
 * keeps a reference to that step, and gives a short label for display.
 */
using System.Text;
using System.Data.SqlClient;
using System.Data;

namespace PS6DataflowConverter
{
    class BatchStep
    {
        public string BatchID { get; set; }
        public string BatchStepID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string CLRType { get; set; }
        public string Expression { get; set; }
        public int Sequence { get; set; }
        public string GoNextConditions { get; set; }
        public string NewCLRType { get; set; }
        public string NewExpression { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Columns are read by ordinal: 0 BatchID through 7 GoNextConditions. A NULL column leaves
        /// its property unchanged, so on a new object it stays null, or 0 for Sequence.
        /// </summary>
        public void Fill(SqlDataReader reader)
        {
            if (!reader.IsDBNull(0)) BatchID = reader.GetString(0);
            if (!reader.IsDBNull(1)) BatchStepID = reader.GetString(1);
            if (!reader.IsDBNull(2)) Name = reader.GetString(2);
            if (!reader.IsDBNull(3)) Description = reader.GetString(3);
            if (!reader.IsDBNull(4)) CLRType = reader.GetString(4);
            if (!reader.IsDBNull(5)) Expression = reader.GetString(5);
            if (!reader.IsDBNull(6)) Sequence = reader.GetInt32(6);
            if (!reader.IsDBNull(7)) GoNextConditions = reader.GetString(7);
        }

        public static string GetColumns()
        {
            return "BatchID, BatchStepID, Name, Description, CLRType, Expression, Sequence, GoNextConditions";
        }

        /// <summary>
        /// Returns single-quoted names separated by commas, in the form a SQL IN (...) list needs.
        /// </summary>
        public static string GetClrTypes()
        {
            return "'BuildCubeCommand', 'RemoveDimensionsFromOLAPCommand', 'ProcessCubeCommand', 'ProcessOLAPDBCommand'," + 
                "'BackupOLAPDBCommand', 'RestoreOLAPDBCommand', 'DeleteOLAPDBCommand'," +
                "'AggregateModuleFactsCommand', 'LoadCubeFactDataCommand', 'LoadModuleDefinitionFactsCommand', " +
                "'LoadCubeTreesCollectedDataCommand', 'LoadModuleDimensionsCommand'," +
                "'LoadModuleDimensionViewsCommand'";
        }

        public static string GetLoadDataSourceWhere()
        {
            // Matches steps that load source data directly, and parallel steps whose Expression
            // text contains LoadSourceDataCommand anywhere.
            return "ClrType='LoadSourceDataCommand' OR (ClrType='ParallelProcessingCommand' AND Expression LIKE '%LoadSourceDataCommand%')";

        }


        public override string ToString()
        {
            // Falls back to the default type name when Name is null or empty.
            if (!string.IsNullOrEmpty(this.Name))
                return this.Name + " - " + this.CLRType;

            return base.ToString();
        }
    }

    class NewBatchStep
    {
        public string NewBatchStepId { get; set; }
        public BatchStep OrgStep { get; set; }

        public string CLRType { get; set; }
        public string Expression { get; set; }
        public int Sequence { get; set; }
        public string GoNextConditions { get; set; }

        /// <summary>
        /// GoNextConditions is not copied here and NewBatchStepId is left unset.
        /// </summary>
        public NewBatchStep(BatchStep step)
        {
            this.OrgStep = step;
            this.CLRType = step.NewCLRType;
            this.Expression = step.NewExpression;
            this.Sequence = step.Sequence;

        }
        public override string ToString()
        {
            // A missing CLRType shows as an error, since the step then has no replacement type.
            if (string.IsNullOrEmpty(this.CLRType)) return "ERROR - NA";
            if (string.IsNullOrEmpty(this.Expression)) return this.CLRType + " - NA";
            // Long expressions are cut to their first 50 characters; an 80-character expression
            // shows only characters 0 to 49.
            return this.CLRType + " - " + (this.Expression.Length > 50 ? this.Expression.Substring(0, 50) : this.Expression);
        }

    }
}

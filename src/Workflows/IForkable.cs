namespace Telbezo.Palplus.LocalTerminal.Application.Workflows
{
    /// <summary>
    /// IForkable forks into a separate subworkflow.
    /// </summary>
    public interface IForkable
    {
        /// <summary>
        /// Call this function to branch into subworkflow.
        /// </summary>
        /// <param name="subWorkflowIndex">
        /// Index of the sub workflow to selected. This function will activate
        /// the subworkflow
        /// <paramref name="subWorkflowIndex"/> is valid.
        /// </param>
        void Fork(int subWorkflowIndex);
    }
}

/*
 * Carries event data for added jobs, built either from one jobs row or from a count plus an
 * action; the count form leaves Job null.
 */
using System;

namespace QuanoDor.SoltaDor
{
    public class JobAddedEventArgs : EventArgs
    {
        private JobsDataSet.JobsRow job;
        public JobsDataSet.JobsRow Job { get { return job; } }
        JobAddedAction action;
        public JobAddedAction Action { get { return action; } }
        public int Count
        {
            get { return count; }
        }
        /// <summary>
        /// Starts at 1 so the single-row constructor reports one job.
        /// </summary>
        private int count = 1;

        public JobAddedEventArgs(JobsDataSet.JobsRow job)
        {
            this.job = job;
        }

        public JobAddedEventArgs(int count, JobAddedAction action)
        {
            this.action = action;
            this.count = count;
        }
    }
}

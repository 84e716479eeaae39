/*
 * Event data carrying one TrainingHistory, which is set only by the constructor.
 */
using System;

namespace Belsarel.VI.App.Common.Components
{
    public class ChangeTrainingHistoryEventArgs : EventArgs
    {
        public TrainingHistory TrainingHistory { get; private set; }
        public ChangeTrainingHistoryEventArgs(TrainingHistory trainingHistory)
        {
            this.TrainingHistory = trainingHistory;
        }
    }
}

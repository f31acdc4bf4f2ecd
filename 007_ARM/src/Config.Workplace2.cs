using System.Drawing;

namespace ARM
{
    /// <summary>Config: the settings of the workplace's counterparty card and of its bulk meter operations.</summary>
    public partial class Config
    {
        /// <summary>The sections of the counterparty card (fViewVocFirm) that are collapsed.</summary>
        public bool hgDopCollaps;
        public bool hgBankCollaps;
        public bool hgDogCollaps;
        public bool hgThirdPersonCollaps;
        public bool hgConsCollaps;
        public bool hgVolCollaps;
        public bool hgTemplateCollaps;
        public bool hgPlatformCollaps;
        public bool hgManagCollaps;

        /// <summary>Bulk operations (MassOperationsF): a task that ended with errors on a concentrator runs again after this many minutes.</summary>
        public bool AutoCheckFailTasks;
        public int AutoCheckIntervalForFailTasksMin = 30;
        /// <summary>Each concentrator of a task writes its exchange to log\MassTask_{task}_DCU_{dcu}.log.</summary>
        public bool UseLogDetail;
        /// <summary>The window's size, place and splitters (an empty size: not saved yet).</summary>
        public Size wSizeMass;
        public Point wPointMass;
        public int massSplitter1 = 250;
        public int massSplitter2 = 200;
    }
}

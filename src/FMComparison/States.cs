using Microsoft.Win32;

namespace FMComparison
{
    /// <summary>
    /// Global list of keys permitted in the stateFull class
    /// </summary>
    public enum ProcessKey
    {
        /// <summary>
        /// First member is 0, so an unset ProcessKey reads as UNDEFINED.
        /// </summary>
        UNDEFINED,
        filePickerOld,
        filePickerNew,
        comparisonProcess,
        filePickerExport,
        folderPickerExport,
        exportProcess
    }

    /// <summary>
    /// Where one file's parse or the comparison stands. UNDETERMINED is 0, so an unset status
    /// means nothing has been asked for yet.
    /// </summary>
    public enum ProcessStatus
    {
        UNDETERMINED,
        Processing,
        Complete,
        Requested
    }

    /// <summary>
    ///  global list of states permitted in the stateFull class
    /// </summary>
    public enum ProcessState
    {
        /// <summary>
        /// First member is 0, so an unassigned ProcessState reads as baseState.
        /// </summary>
        baseState,
        requestingPath,
        parseInProgress,
        parseComplete,
        parseFailed,
        comparisonRequested,
        comparisonInProgress,
        comparisonComplete,
        comparisonFailed
    }
}

/*
 * Holds the app's display text as static read-only properties. Each property returns the same
 * fixed English literal on every read, with no lookup by culture, so changing a text means editing
 * its property here.
 */
namespace CyriLio.Resources
{
    /// <summary>
    /// The app's strings, one per key that code or XAML (x:Static) reads.
    /// </summary>
    public static class Resource
    {
        public static string AbcDataCollectionNotSetup => "ABC data collection is not set up for this session.";
        public static string AppointmentSummaryPageTitle => "Appointment Summary";
        public static string Cancel => "Cancel";
        public static string ChangeAndClear => "Change and Clear";
        public static string ChangingTheParticipantNameWillClearTheirSignature => "Changing the participant name will clear their signature.";
        public static string ClearBoth => "Clear Both";
        public static string ClearNameAndSignature => "Clear Name and Signature?";
        public static string ClearSignature => "Clear Signature?";
        public static string ClearingTheParticipantNameWillAlsoClearTheirSignature => "Clearing the participant name will also clear their signature.";
        public static string ClientInformation => "Client Information";
        public static string ClientSignature => "Client Signature";
        public static string Comment => "Comment";
        public static string Confirm => "Confirm";
        /// <summary>
        /// Same text as SessionNotesContinuePromptPositiveButton, but the two are separate keys, so
        /// either can change without the other.
        /// </summary>
        public static string Continue => "Continue";
        public static string Details => "Details";
        public static string Done => "Done";
        public static string Duration => "Duration";
        public static string EndSession => "End Session";
        public static string EndTime => "End Time";
        public static string EnterNotesHere => "Enter notes here";
        /// <summary>
        /// AppointmentCompleteViewModel uses this as the alert title when confirming an appointment
        /// fails with an HTTP error.
        /// </summary>
        public static string Error => "Error";
        public static string Frequency => "Frequency";
        /// <summary>
        /// GraphAll and GraphAllPageTitle hold the same text as separate keys, so a label and a
        /// page title can be changed independently.
        /// </summary>
        public static string GraphAll => "Graph All";
        public static string GraphAllPageTitle => "Graph All";
        public static string GraphTarget => "Graph Target";
        public static string GraphingFailureZero => "There is no data to graph for this target.";
        public static string GraphingSuccess => "Target graphed.";
        public static string Hours => "Hours";
        public static string IndexNETView => "NET Trials";
        public static string IndexView => "Index";
        public static string Instructions => "Instructions";
        public static string MapView => "Map";
        /// <summary>
        /// A composite format string: string.Format(MinimumTrialRequirement, 3) gives "3 more
        /// trial(s) are needed before this target can be graphed." Shown without formatting, the
        /// {0} appears as it is.
        /// </summary>
        public static string MinimumTrialRequirement => "{0} more trial(s) are needed before this target can be graphed.";
        public static string Minutes => "Minutes";
        public static string Name => "Name";
        public static string No => "No";
        public static string NoMax => "No Max";
        /// <summary>
        /// AppointmentCompleteViewModel titles each read-only notes item in the summary with this
        /// text.
        /// </summary>
        public static string Notes => "Notes";
        public static string Offline => "Offline";
        public static string PercentCorrect_Title => "Percent Correct";
        public static string PercentIndependent_Title => "Percent Independent";
        public static string PinnedTrialPageTitle => "Pinned Trials";
        public static string ProviderSignature => "Provider Signature";
        public static string Rate => "Rate";
        public static string RatingScale => "Rating Scale";
        public static string RequiredField => "Required";
        public static string Score => "Score";
        /// <summary>
        /// Message for an end time not after the start. AppointmentCompleteViewModel itself does
        /// not show it: its TotalTimeWorked just falls to zero in that case.
        /// </summary>
        public static string SessionNoteAppointmentTimeRangeError => "The end time must be after the start time.";
        public static string SessionNotes => "Session Notes";
        public static string SessionNotesCompleteAllRequiredNotes => "Complete all required notes before continuing.";
        public static string SessionNotesContinuePromptBody => "Some required session notes are not complete. Do you want to continue anyway?";
        public static string SessionNotesContinuePromptPositiveButton => "Continue";
        public static string SessionNotesContinuePromptTitle => "Required Notes Incomplete";
        public static string SessionNotesItemNoNotesForServiceCode => "There are no session notes for this service code.";
        /// <summary>
        /// Body of the timer prompt whose title is SessionTimerNotStartedTitle; the two are kept as
        /// separate keys.
        /// </summary>
        public static string SessionTimerNotStartedBody => "The session timer has not been started. Do you want to start it now?";
        public static string SessionTimerNotStartedTitle => "Session Timer Not Started";
        public static string Signatures => "Signatures";
        public static string SignaturesCaptured => "Signatures Captured";
        public static string StartTime => "Start Time";
        public static string TargetsCantBeGraphedYetHeader => "Targets that can't be graphed yet";
        public static string TargetsDataCollectedHeader => "Targets with data collected";
        public static string TargetsNoDataCollectedHeader => "Targets with no data collected";
        public static string TaskAnalysis => "Task Analysis";
        public static string TimeSampling => "Time Sampling";
        public static string TreeView => "Tree";
        public static string TrialCommentsDontExistSubText => "Comments added to this target will show here.";
        public static string TrialCommentsDontExistTitle => "No comments yet";
        public static string TrialGraphingDataStartTimer => "Start the session timer to graph data.";
        public static string TrialNewCommentPlaceholder => "Add a comment";
        public static string ViewAppointmentDetails => "View Appointment Details";
        public static string Yes => "Yes";
    }
}

/*
 * Holds one step of an action checklist: its display name, help text, and flags saying whether the
 * step is needed and whether it is completed.
 */
namespace BrassUnity
{
    public class ActionChecklistStep
    {
        /// <summary>
        /// Short form: the step starts as needed and not yet completed.
        /// </summary>
        public ActionChecklistStep(string stepName, string stepHelpText)
            : this(stepName, true, false, stepHelpText) {}

        public ActionChecklistStep(string stepName, bool isStepNeeded, bool isStepCompleted, string stepHelpText)
        {
            StepName = stepName;
            IsStepNeeded = isStepNeeded;
            IsStepCompleted = isStepCompleted;
            StepHelpText = stepHelpText;
        }

        public bool IsStepCompleted { get; set; }
        public bool IsStepNeeded { get; set; }
        public string StepName { get; set; }

        public string StepHelpText { get; set; }
    }
}

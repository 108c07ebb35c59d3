/*
 * A checklist step holding the loan amount; being an int, it stays 0 until set.
 */
namespace BrassUnity
{
    public class LoanStep : ActionChecklistStep
    {
        public LoanStep()
            : base(Language.Get("ACTION_CHECKLIST_TAKE_LOAN", "Game"), Language.Get("ACTION_CHECKLIST_TAKE_LOAN_HELP", "Game")) {}

        public int LoanAmount { get; set; }
    }
}

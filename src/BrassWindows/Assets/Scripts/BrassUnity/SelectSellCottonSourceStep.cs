/*
 * A checklist step holding the cotton mill ID, which the sell cotton checklist casts to CottonMill
 * and clears after reading.
 */
namespace BrassUnity
{
    public class SelectSellCottonSourceStep : ActionChecklistStep
    {
        public SelectSellCottonSourceStep()
            : base(Language.Get("ACTION_CHECKLIST_SELECT_SELL_COTTON_SOURCE", "Game"), Language.Get("ACTION_CHECKLIST_SELECT_SELL_COTTON_SOURCE_HELP", "Game")) {}

        public string CottonMillUnityID { get; set; }
    }
}

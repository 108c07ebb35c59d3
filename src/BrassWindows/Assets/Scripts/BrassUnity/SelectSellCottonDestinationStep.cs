/*
 * A checklist step for the sale destination: a port ID plus a flag, which the sell cotton
 * checklist passes on as port and toDistantMarket.
 */
namespace BrassUnity
{
    public class SelectSellCottonDestinationStep : ActionChecklistStep
    {
        public SelectSellCottonDestinationStep()
            : base(Language.Get("ACTION_CHECKLIST_SELECT_SELL_COTTON_DESTINATION", "Game"), Language.Get("ACTION_CHECKLIST_SELECT_SELL_COTTON_DESTINATION_HELP", "Game")) {}

        public string PortUnityID { get; set; }
        public bool IsToDistantMarket { get; set; }
    }
}

/*
 * Builds and runs a selection popup that is anchored to an object on the board. Each public
 * SetupFor method first finds the scene object by its ID and sets StartLocation to that object's
 * position. It then reads the slot, connection or building from BrassInternals.GameLogic, sets a
 * localized title, and fills ItemList with one or two prefab containers through SetItems. A
 * per-mode callback gives each container its visuals, tooltip, name and click handler. Clicks fill
 * one of three shared event-args objects and raise the matching public event. Awake gathers
 * references, Start creates the args objects, and hiding the popup destroys the items it built.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

namespace BrassUnity {
  /// <summary>
  /// One instance serves every popup mode; which event a click raises depends only on the handler
  /// that the mode's setup attached to the container.
  /// </summary>
  public class SelectionPopupController : GenericPopupController {
    public delegate void BuildingSelectionClickedHandler( BuildIndustrySelectionPopupControllerEventArgs selectionArgs );
    /// <summary>
    /// Each event starts with an empty delegate, so the click handlers can raise it without a null
    /// check even when nothing has subscribed.
    /// </summary>
    public event BuildingSelectionClickedHandler BuildingSelectionClicked = delegate { };

    public delegate void ConnectionSelectionClickedHandler( BuildConnectionSelectionPopupControllerEventArgs selectionArgs );
    public event ConnectionSelectionClickedHandler ConnectionSelectionClicked = delegate { };

    public delegate void SellCottonSourceSelectionClickedHandler( SellCottonSelectionPopupControllerEventArgs selectionArgs );
    /// <summary>
    /// The source and destination steps of selling cotton share the same args type and the same
    /// SellCottonArgs instance, so values set in one step are still present in the other.
    /// </summary>
    public event SellCottonSourceSelectionClickedHandler SellCottonSourceSelectionClicked = delegate { };

    public delegate void SellCottonDestinationSelectionClickedHandler( SellCottonSelectionPopupControllerEventArgs selectionArgs );
    public event SellCottonDestinationSelectionClickedHandler SellCottonDestinationSelectionClicked = delegate { };

    /// <summary>
    /// The container and overlay prefabs are set from outside the class; SetItems clones one of
    /// each per item and parents the overlay under the container.
    /// </summary>
    public GameObject ObjectContainerPrefab;
    public GameObject ObjectContainerOverlayPrefab;

    /// <summary>
    /// SetupForSellCottonDestination gives this name to the distant-market item, and
    /// OnSellCottonDestinationSelectionClicked compares the clicked object's name against it to set
    /// IsToDistantMarket.
    /// </summary>
    private readonly string DistantMarketName = "DistantMarket";

    /// <summary>
    /// These four references are looked up by path in PrepareReferences, which runs from Awake.
    /// </summary>
    private GameObject ItemList;
    private GameObject ConnectionCounter;
    private tk2dTextMesh ConnectionCountText;
    private tk2dSprite ConnectionCountIcon;

    private GameObject IndustrySlot { get; set; }
    /// <summary>
    /// These args objects are reused for every popup and click, so a property keeps its last value
    /// until some setup or click overwrites it.
    /// </summary>
    private BuildIndustrySelectionPopupControllerEventArgs BuildIndustryArgs { get; set; }
    private BuildConnectionSelectionPopupControllerEventArgs BuildConnectionArgs { get; set; }
    private SellCottonSelectionPopupControllerEventArgs SellCottonArgs { get; set; }

    // Methods
    #region Unity Stuff

    void Awake() {
      // Awake runs before Start and before any setup call, so ItemList and the counter references
      // exist by the time a popup is filled.
      PrepareReferences();
    }

    void Start() {
      // The setup and click methods write into these objects, so no SetupFor method may run before
      // Start; otherwise the args properties are still null.
      BuildIndustryArgs = new BuildIndustrySelectionPopupControllerEventArgs();
      BuildConnectionArgs = new BuildConnectionSelectionPopupControllerEventArgs();
      SellCottonArgs = new SellCottonSelectionPopupControllerEventArgs();
    }
    #endregion

    #region Popup Specific Entry

    /// <summary>
    /// Offers one item per building type the slot accepts; clicking an item raises
    /// BuildingSelectionClicked with the slot ID stored here and the building ID read from the
    /// clicked item's name.
    /// </summary>
    public void SetupForBuildIndustryPopup( string industrySlotUnityID ) {
      GameObject industrySlotGameObject = GameObject.Find( industrySlotUnityID );
      StartLocation = industrySlotGameObject.transform.position;
      BuildIndustryArgs.IndustrySlotUnityID = industrySlotUnityID;
      BrassInternals.BuildingSlot buildingSlot = BrassInternals.GameLogic.GetBuildingSlot( industrySlotUnityID );
      SetTitle( GetBuildIndustryPopupTitle( buildingSlot ) );
      SetBuildIndustryItems( buildingSlot );
      // Only the connection popup shows the remaining-connections counter; every other mode hides
      // it, because the same instance is reused between modes.
      HideRemainingConnectionCounter();
    }

    /// <summary>
    /// Shows a single item for the link between the connection's two regions, together with the
    /// current player's count of connection tokens.
    /// </summary>
    public void SetupForBuildConnectionPopup( string connectionUnityID ) {
      GameObject connectionObject = GameObject.Find( connectionUnityID );
      StartLocation = connectionObject.transform.position;
      BuildConnectionArgs.ConnectionUnityID = connectionUnityID;
      BrassInternals.Connection connection = BrassInternals.GameLogic.GetConnection( connectionUnityID );
      SetTitle( GetBuildConnectionPopupTitle( connection ) );
      SetBuildConnectionItem( connection );
      // The counter text is refreshed before it is shown, so the displayed token count matches the
      // current player.
      UpdateConnectionCounter();
      ShowRemainingConnectionCounter();
    }

    /// <summary>
    /// Nothing is written into SellCottonArgs here; SetupForSetSellCottonSource stores the mill ID
    /// while it configures the item.
    /// </summary>
    public void SetupForSellCottonSelectSourcePopup( string industrySlotUnityID ) {
      GameObject industrySlotGameObject = GameObject.Find( industrySlotUnityID );
      StartLocation = industrySlotGameObject.transform.position;
      BrassInternals.BuildingSlot buildingSlot = BrassInternals.GameLogic.GetBuildingSlot( industrySlotUnityID );
      SetTitle( GetSellCottonSourcePopupTitle( buildingSlot ) );
      SetSellCottonSourceItem( buildingSlot );
      HideRemainingConnectionCounter();
    }

    /// <summary>
    /// The popup opens at the destination slot, while the cotton mill is found by its building ID
    /// rather than by a slot ID.
    /// </summary>
    public void SetupForSellCottonSelectDestinationPopup( string cottonMillUnityID, string destinationIndustrySlotUnityID ) {
      GameObject destinationIndustryGameObject = GameObject.Find( destinationIndustrySlotUnityID );
      StartLocation = destinationIndustryGameObject.transform.position;
      // The mill is passed on to each item so that GameLogic can check whether it can sell to the
      // distant market or to this port.
      BrassInternals.Building cottonMill = BrassInternals.GameLogic.GetBuilding( cottonMillUnityID );
      BrassInternals.BuildingSlot buildingSlotDestination = BrassInternals.GameLogic.GetBuildingSlot( destinationIndustrySlotUnityID );
      SetTitle( GetSellCottonDestinationPopupTitle( buildingSlotDestination ) );
      SetSellCottonDestinationItem( cottonMill, buildingSlotDestination );
      HideRemainingConnectionCounter();
    }

    /// <summary>
    /// Two items are shown side by side: index 0 sells cotton from the slot's mill and raises
    /// SellCottonSourceSelectionClicked, and index 1 upgrades and raises BuildingSelectionClicked.
    /// </summary>
    public void SetupForSellCottonAndUpdateIndustryPopup( string industrySlotUnityID ) {
      GameObject industrySlotGameObject = GameObject.Find( industrySlotUnityID );
      StartLocation = industrySlotGameObject.transform.position;
      BuildIndustryArgs.IndustrySlotUnityID = industrySlotUnityID;
      BrassInternals.BuildingSlot buildingSlot = BrassInternals.GameLogic.GetBuildingSlot( industrySlotUnityID );
      SetTitle( GetSellCottonAndUpdatePopupTitle( buildingSlot ) );
      SetSellCottonAndUpdateItems( buildingSlot );
      HideRemainingConnectionCounter();
    }

    /// <summary>
    /// A single upgrade item; its click raises BuildingSelectionClicked with the slot ID stored
    /// here and the ID of the player's next building of the same type.
    /// </summary>
    public void SetupForUpdateIndustryPopup( string industrySlotUnityID ) {
      GameObject industrySlotGameObject = GameObject.Find( industrySlotUnityID );
      StartLocation = industrySlotGameObject.transform.position;
      BuildIndustryArgs.IndustrySlotUnityID = industrySlotUnityID;
      BrassInternals.BuildingSlot buildingSlot = BrassInternals.GameLogic.GetBuildingSlot( industrySlotUnityID );
      SetTitle( GetUpdatePopupTitle( buildingSlot ) );
      SetUpdateItem( buildingSlot );
      HideRemainingConnectionCounter();
    }

    /// <summary>
    /// A read-only view: the item has touch disabled and gets no click handler, so this mode raises
    /// no event.
    /// </summary>
    public void SetupForIndustryDetailsPopup( string industrySlotUnityID ) {
      GameObject industrySlotGameObject = GameObject.Find( industrySlotUnityID );
      StartLocation = industrySlotGameObject.transform.position;
      BrassInternals.BuildingSlot buildingSlot = BrassInternals.GameLogic.GetBuildingSlot( industrySlotUnityID );
      SetTitle( GetIndustryDetailsPopupTitle( buildingSlot ) );
      SetIndustryDetailItem( buildingSlot );
      HideRemainingConnectionCounter();
    }

    /// <summary>
    /// Used during bankruptcy; the title is filled with the value returned by GetDebtPayoffValue
    /// for the slot's building, and clicking the item raises BuildingSelectionClicked.
    /// </summary>
    public void SetupForSellBuilding( string industrySlotUnityID ) {
      GameObject industrySlotGameObject = GameObject.Find( industrySlotUnityID );
      StartLocation = industrySlotGameObject.transform.position;
      BrassInternals.BuildingSlot buildingSlot = BrassInternals.GameLogic.GetBuildingSlot( industrySlotUnityID );
      // The title text is formatted with the invariant culture, so the number is written the same
      // way whatever the device locale.
      string popupTitle = string.Format( CultureInfo.InvariantCulture, Language.Get( "BANKRUPTCY_SELL_BUILDING_POPUP_TITLE", "Game" ), buildingSlot.Building.GetDebtPayoffValue() );
      SetTitle( popupTitle );
      SetSellIndustryItem( buildingSlot );
      HideRemainingConnectionCounter();
    }
    #endregion

    #region Ui Element Clicked Actions
    /// <summary>
    /// The container's name was set to the building's UnityID during setup, so the clicked object's
    /// name identifies the chosen building.
    /// </summary>
    private void OnBuildingSelectionClicked( tk2dUIItem sender ) {
      GameObject senderGameObject = sender.gameObject;

      BuildIndustryArgs.IndustryUnityID = senderGameObject.name;

      BuildingSelectionClicked( BuildIndustryArgs );
    }

    /// <summary>
    /// The sender is ignored because SetupForBuildConnectionAction filled BuildConnectionArgs when
    /// it built the single item.
    /// </summary>
    private void OnConnectionSelectionClicked( tk2dUIItem sender ) {
      ConnectionSelectionClicked( BuildConnectionArgs );
    }

    private void OnSellCottonSourceSelectionClicked( tk2dUIItem sender ) {
      SellCottonSourceSelectionClicked( SellCottonArgs );
    }

    /// <summary>
    /// Both items of the destination popup share this handler; only the clicked object's name tells
    /// the distant-market item apart from the port item.
    /// </summary>
    private void OnSellCottonDestinationSelectionClicked( tk2dUIItem sender ) {
      GameObject senderGameObject = sender.gameObject;

      // The flag is set on both branches because SellCottonArgs is reused and could still hold the
      // value from an earlier click.
      if( senderGameObject.name.Equals( DistantMarketName ) ) {
        SellCottonArgs.IsToDistantMarket = true;
      } else {
        SellCottonArgs.IsToDistantMarket = false;
      }

      SellCottonDestinationSelectionClicked( SellCottonArgs );
    }
    #endregion

    #region Helper Methods

    /// <summary>
    /// The paths must exist under this object; if Find returns null, reading .gameObject or calling
    /// GetComponentInChildren on it throws.
    /// </summary>
    protected override void PrepareReferences() {
      base.PrepareReferences();
      ItemList = gameObject.transform.Find( "Popup/ItemList" ).gameObject;
      ConnectionCounter = gameObject.transform.Find( "Popup/ConnectionCounter" ).gameObject;
      ConnectionCountText = gameObject.transform.Find( "Popup/ConnectionCounter/ConnectionCountText" ).GetComponentInChildren<tk2dTextMesh>();
      ConnectionCountIcon = gameObject.transform.Find( "Popup/ConnectionCounter/ConnectionCountIcon" ).GetComponentInChildren<tk2dSprite>();
    }

    private string GetBuildIndustryPopupTitle( BrassInternals.BuildingSlot buildingSlot ) {
      // The region name fills the single placeholder in the localized title.
      string regionName = buildingSlot.GetRegion().Name;
      return string.Format( CultureInfo.InvariantCulture, Language.Get( "BUILD_INDUSTRY_POPUP_TITLE", "Game" ), regionName );
    }

    private string GetBuildConnectionPopupTitle( BrassInternals.Connection connection ) {
      // Any period other than Channel uses the rail title text.
      string period = BrassInternals.GameState.Instance.Period.Equals( BrassInternals.Periods.Channel ) ? Language.Get( "BUILD_CONNECTION_POPUP_TITLE_CHANNEL", "Game" ) : Language.Get( "BUILD_CONNECTION_POPUP_TITLE_RAIL", "Game" );
      // The localized format receives the period text as argument 0 and the names of the two
      // connected regions as arguments 1 and 2.
      return string.Format( CultureInfo.InvariantCulture, Language.Get( "BUILD_CONNECTION_POPUP_TITLE", "Game" ), period, connection.R1.Name, connection.R2.Name );
    }

    private string GetSellCottonSourcePopupTitle( BrassInternals.BuildingSlot buildingSlot ) {
      return string.Format( CultureInfo.InvariantCulture, Language.Get( "SELL_COTTON_SOURCE_POPUP_TITLE", "Game" ), buildingSlot.GetRegion().Name );
    }

    /// <summary>
    /// The parameter is not used; the title is the fixed localized string, and the same applies to
    /// the next three title helpers.
    /// </summary>
    private string GetSellCottonDestinationPopupTitle( BrassInternals.BuildingSlot buildingSlot ) {
      return Language.Get( "SELL_COTTON_DESTINATION_POPUP_TITLE", "Game" );
    }

    private string GetSellCottonAndUpdatePopupTitle( BrassInternals.BuildingSlot buildingSlot ) {
      return Language.Get( "SELL_COTTON_AND_UPGRADE_POPUP_TITLE", "Game" );
    }

    private string GetUpdatePopupTitle( BrassInternals.BuildingSlot buildingSlot ) {
      return Language.Get( "UPGRADE_POPUP_TITLE", "Game" );
    }

    private string GetIndustryDetailsPopupTitle( BrassInternals.BuildingSlot buildingSlot ) {
      return Language.Get( "INDUSTRY_DETAILS_POPUP_TITLE", "Game" );
    }

    /// <summary>
    /// Callback type that SetItems calls once per item with the new container, its overlay and the
    /// item's zero-based index.
    /// </summary>
    private delegate void ConfirgureItem( GameObject objectContainer, GameObject objectContainerOverlay, int currentItemNumber );
    /// <summary>
    /// Lays out the items: one item sits at the centre, two sit at x = -120 and x = +120. For any
    /// other count an error is logged and the items are still created and configured, but their
    /// position is not set.
    /// </summary>
    private void SetItems( int numberOfItems, ConfirgureItem configureItem ) {
      for( int i = 0; i < numberOfItems; i++ ) {
        GameObject objectContainer = (GameObject)GameObject.Instantiate( ObjectContainerPrefab );
        // Assigning the parent keeps the object's world transform, so the local scale is then set
        // to one to size the item in ItemList's own space.
        objectContainer.transform.parent = ItemList.transform;
        objectContainer.transform.localScale = Vector3.one;

        GameObject objectContainerOverlay = (GameObject)GameObject.Instantiate( ObjectContainerOverlayPrefab );
        // The overlay is placed at the container's origin at unit scale, so it covers the
        // container exactly.
        objectContainerOverlay.transform.parent = objectContainer.transform;
        objectContainerOverlay.transform.localScale = Vector3.one;
        objectContainerOverlay.transform.localPosition = Vector3.zero;

        if( numberOfItems == 1 ) {
          objectContainer.transform.localPosition = Vector3.zero;
        } else if( numberOfItems == 2 ) {
          if( i == 0 ) {
            objectContainer.transform.localPosition = new Vector3( -120f, 0, 0 );
          } else {
            objectContainer.transform.localPosition = new Vector3( 120f, 0, 0 );
          }
        } else {
          Log.Error( "Can only have 1 or 2 objects on selection popup." );
        }

        // The index lets each mode pick different content per slot position, such as building type
        // i or distant market versus port.
        configureItem( objectContainer, objectContainerOverlay, i );
      }
    }

    private void SetBuildIndustryItems( BrassInternals.BuildingSlot buildingSlot ) {
      // The item count is the number of building types the slot accepts; two types give items at
      // -120 and +120, while three would log an error in SetItems.
      var numberOfItems = buildingSlot.ValidBuildings.Length;
      SetItems( numberOfItems, ( GameObject objectContainer, GameObject objectContainerOverlay, int currentItemNumber ) => {
        SetupForBuildIndustryAction( buildingSlot, objectContainer, objectContainerOverlay, currentItemNumber );
      } );
    }

    private void SetBuildConnectionItem( BrassInternals.Connection connection ) {
      var numberOfItems = 1;
      SetItems( numberOfItems, ( GameObject objectContainer, GameObject objectContainerOverlay, int currentItemNumber ) => {
        SetupForBuildConnectionAction( connection, objectContainer, objectContainerOverlay );
      } );
    }

    private void SetSellCottonSourceItem( BrassInternals.BuildingSlot buildingSlot ) {
      var numberOfItems = 1;
      SetItems( numberOfItems, ( GameObject objectContainer, GameObject objectContainerOverlay, int currentItemNumber ) => {
        SetupForSetSellCottonSource( buildingSlot, objectContainer, objectContainerOverlay );
      } );
    }

    private void SetSellCottonDestinationItem( BrassInternals.Building cottonMill, BrassInternals.BuildingSlot buildingSlotDestination ) {
      BrassInternals.Building destination = buildingSlotDestination.Building;

      // A border port offers only the distant-market item at index 0; any other destination also
      // gets the port item at index 1.
      var numberOfItems = destination is BrassInternals.BorderPort ? 1 : 2;
      SetItems( numberOfItems, ( GameObject objectContainer, GameObject objectContainerOverlay, int currentItemNumber ) => {
        SetupForSellCottonDestination( cottonMill, buildingSlotDestination, objectContainer, objectContainerOverlay, currentItemNumber );
      } );
    }

    private void SetSellCottonAndUpdateItems( BrassInternals.BuildingSlot buildingSlot ) {
      var numberOfItems = 2;
      SetItems( numberOfItems, ( GameObject objectContainer, GameObject objectContainerOverlay, int currentItemNumber ) => {
        // Index 0 is the sell-cotton item on the left and index 1 is the upgrade item on the
        // right.
        if( currentItemNumber == 0 ) {
          SetupForSetSellCottonSource( buildingSlot, objectContainer, objectContainerOverlay );
        } else {
          SetupForUpgradeAction( buildingSlot, objectContainer, objectContainerOverlay );
        }
      } );
    }

    private void SetUpdateItem( BrassInternals.BuildingSlot buildingSlot ) {
      var numberOfItems = 1;
      SetItems( numberOfItems, ( GameObject objectContainer, GameObject objectContainerOverlay, int currentItemNumber ) => {
        SetupForUpgradeAction( buildingSlot, objectContainer, objectContainerOverlay );
      } );
    }

    private void SetIndustryDetailItem( BrassInternals.BuildingSlot buildingSlot ) {
      var numberOfItems = 1;
      SetItems( numberOfItems, ( GameObject objectContainer, GameObject objectContainerOverlay, int currentItemNumber ) => {
        SetupForIndustryDetails( buildingSlot, objectContainer, objectContainerOverlay );
      } );
    }
    private void SetSellIndustryItem( BrassInternals.BuildingSlot buildingSlot ) {
      var numberOfItems = 1;
      SetItems( numberOfItems, ( GameObject objectContainer, GameObject objectContainerOverlay, int currentItemNumber ) => {
        SetupForSellIndustryAction( buildingSlot, objectContainer, objectContainerOverlay );
      } );
    }

    private void SetupForBuildIndustryAction( BrassInternals.BuildingSlot buildingSlot, GameObject objectContainer, GameObject objectContainerOverlay, int currentItemNumber ) {
      // The item index picks the building type, and GetBuilding returns the current player's top
      // building of that type.
      var buildingType = buildingSlot.ValidBuildings[currentItemNumber];
      var building = GetBuilding( buildingType );

      var buildNotPossibleReasons = BrassInternals.GameLogic.GetBuildNotPossibleReasons( buildingSlot, building );

      var tooltipText = GetBuildTooltipText( buildingType, buildNotPossibleReasons );

      var objectContainerOverlayController = objectContainerOverlay.GetComponent<ObjectContainerOverlayController>();
      objectContainerOverlayController.HideAll();
      objectContainerOverlayController.ShowFunctionTooltip( tooltipText );

      var objectContainerController = objectContainer.GetComponent<ObjectContainerController>();
      objectContainerController.SetIndustry( building );

      // The item is greyed out when any reason blocks the build, unless one of the reasons is
      // NO_CARD_BUT_CAN_BUILD_WITH_TWO_ACTIONS. For example, a list with only that reason stays
      // enabled, and a list with only another reason is disabled. Touch is switched back on after
      // disabling, and the click handler below is attached in both cases.
      if( buildNotPossibleReasons.Count != 0 && !buildNotPossibleReasons.Contains( BrassInternals.GameLogic.BuildNotPossibleReasons.NO_CARD_BUT_CAN_BUILD_WITH_TWO_ACTIONS ) ) {
        objectContainerController.DisableContainer();
        objectContainerController.EnableTouch();
      }

      // OnBuildingSelectionClicked reads this name as IndustryUnityID.
      objectContainer.name = building.UnityID;
      objectContainer.GetComponent<tk2dUIItem>().OnClickUIItem += OnBuildingSelectionClicked;
    }

    private void SetupForBuildConnectionAction( BrassInternals.Connection connection, GameObject objectContainer, GameObject objectContainerOverlay ) {
      var buildNotPossibleReasons = BrassInternals.GameLogic.GetLinkNotPossibleReasons( connection );
      // Link reasons use the same BuildNotPossibleReasons list type as industry builds.
      var tooltipText = GetConnectTooltipText( buildNotPossibleReasons );

      var objectContainerOverlayController = objectContainerOverlay.GetComponent<ObjectContainerOverlayController>();
      objectContainerOverlayController.HideAll();
      objectContainerOverlayController.ShowFunctionTooltip( tooltipText );

      var objectContainerController = objectContainer.GetComponent<ObjectContainerController>();
      objectContainerController.SetConnection( connection );

      // The name joins the two region objects' string forms with an underscore; the args below use
      // the regions' Name values instead.
      objectContainer.name = connection.R1 + "_" + connection.R2;
      objectContainer.GetComponent<tk2dUIItem>().OnClickUIItem += OnConnectionSelectionClicked;

      // The args are filled at setup time because the connection click handler never reads its
      // sender.
      BuildConnectionArgs.Region1 = connection.R1.Name;
      BuildConnectionArgs.Region2 = connection.R2.Name;
    }

    private void SetupForSetSellCottonSource( BrassInternals.BuildingSlot buildingSlot, GameObject objectContainer, GameObject objectContainerOverlay ) {
      var building = buildingSlot.Building;

      var sellCottonNotPossibleReasons = BrassInternals.GameLogic.GetSellCottonSourceNotPossibleReasons( building );

      var tooltipText = GetSellCottonSourceTooltipText( sellCottonNotPossibleReasons );

      var objectContainerOverlayController = objectContainerOverlay.GetComponent<ObjectContainerOverlayController>();
      objectContainerOverlayController.HideAll();
      objectContainerOverlayController.ShowFunctionTooltip( tooltipText );

      var objectContainerController = objectContainer.GetComponent<ObjectContainerController>();
      objectContainerController.SetIndustry( building );

      objectContainer.name = building.UnityID;
      objectContainer.GetComponent<tk2dUIItem>().OnClickUIItem += OnSellCottonSourceSelectionClicked;

      // This stores the building's UnityID that was just assigned as the container name, so the
      // source click already carries the mill's ID.
      SellCottonArgs.CottonMillUnityID = objectContainer.gameObject.name;
    }

    private void SetupForSellCottonDestination( BrassInternals.Building cottonMill, BrassInternals.BuildingSlot buildingSlotDestination, GameObject objectContainer, GameObject objectContainerOverlay, int currentItemNumber ) {
      var building = buildingSlotDestination.Building;
      List<BrassInternals.GameLogic.SellCottonNotPossibleReasons> sellCottonNotPossibleReasons;
      // Index 0 is always the distant market, which matches the IsToDistantMarket check on click;
      // index 1 is the port.
      if( currentItemNumber == 0 ) {
        objectContainer.GetComponent<ObjectContainerController>().SetSellCottonDistantMarket();
        objectContainer.name = DistantMarketName;
        sellCottonNotPossibleReasons = BrassInternals.GameLogic.GetSellCottonDestinationNotPossibleReasons( cottonMill, building, true );
      } else {
        // The building is passed with an as-cast, which yields null when the destination is not a
        // Port.
        objectContainer.GetComponent<ObjectContainerController>().SetSellCottonPort( building as BrassInternals.Port );
        objectContainer.name = building.UnityID;
        sellCottonNotPossibleReasons = BrassInternals.GameLogic.GetSellCottonDestinationNotPossibleReasons( cottonMill, building, false );
      }


      // The tooltip uses the market text for index 0 and the port text for index 1, unless a
      // reason blocks the sale.
      var tooltipText = GetSellCottonDestinationTooltipText( sellCottonNotPossibleReasons, currentItemNumber == 0 );

      var objectContainerOverlayController = objectContainerOverlay.GetComponent<ObjectContainerOverlayController>();
      objectContainerOverlayController.HideAll();
      objectContainerOverlayController.ShowFunctionTooltip( tooltipText );

      objectContainer.GetComponent<tk2dUIItem>().OnClickUIItem += OnSellCottonDestinationSelectionClicked;

      // Any blocking reason greys the item out, but touch is switched back on and its click
      // handler stays attached.
      if( sellCottonNotPossibleReasons.Count != 0 ) {
        objectContainer.GetComponent<ObjectContainerController>().DisableContainer();
        objectContainer.GetComponent<ObjectContainerController>().EnableTouch();
      }

      // Both items store the destination building's ID; the click handler tells the two choices
      // apart only through IsToDistantMarket.
      SellCottonArgs.PortUnityID = building.UnityID;
    }

    /// <summary>
    /// Shows the building already in the slot with the overlay hidden and touch disabled; no click
    /// handler is attached, so nothing is raised.
    /// </summary>
    private static void SetupForIndustryDetails( BrassInternals.BuildingSlot buildingSlot, GameObject objectContainer, GameObject objectContainerOverlay ) {
      var building = buildingSlot.Building;

      var objectContainerOverlayController = objectContainerOverlay.GetComponent<ObjectContainerOverlayController>();
      objectContainerOverlayController.HideAll();

      var objectContainerController = objectContainer.GetComponent<ObjectContainerController>();
      objectContainerController.SetIndustry( building );

      objectContainer.name = building.UnityID;

      objectContainer.GetComponent<ObjectContainerController>().DisableTouch();
    }

    private void SetupForUpgradeAction( BrassInternals.BuildingSlot buildingSlot, GameObject objectContainer, GameObject objectContainerOverlay ) {
      // The upgrade shows the current player's top building of the same runtime type as the
      // building in the slot; for example, a slot holding a CottonMill shows the player's top
      // CottonMill.
      var buildingType = buildingSlot.Building.GetType();
      var building = GetBuilding( buildingType );

      var tooltipText = GetUpdateTooltipText( building );

      var objectContainerOverlayController = objectContainerOverlay.GetComponent<ObjectContainerOverlayController>();
      objectContainerOverlayController.HideAll();
      objectContainerOverlayController.ShowFunctionTooltip( tooltipText );

      var objectContainerController = objectContainer.GetComponent<ObjectContainerController>();
      objectContainerController.SetIndustry( building );

      objectContainer.name = building.UnityID;
      // Upgrade clicks reuse the build handler, so BuildIndustryArgs carries the slot ID set by
      // the caller and this building's UnityID.
      objectContainer.GetComponent<tk2dUIItem>().OnClickUIItem += OnBuildingSelectionClicked;
    }

    /// <summary>
    /// Shows the slot's existing building with a fixed tooltip; its click raises
    /// BuildingSelectionClicked with that building's UnityID.
    /// </summary>
    private void SetupForSellIndustryAction( BrassInternals.BuildingSlot buildingSlot, GameObject objectContainer, GameObject objectContainerOverlay ) {
      var building = buildingSlot.Building;
      var tooltipText = Language.Get( "BANKRUPTCY_SELL_BUILDING_POPUP_TOOLTIP", "Game" );

      var objectContainerOverlayController = objectContainerOverlay.GetComponent<ObjectContainerOverlayController>();
      objectContainerOverlayController.HideAll();
      objectContainerOverlayController.ShowFunctionTooltip( tooltipText );

      var objectContainerController = objectContainer.GetComponent<ObjectContainerController>();
      objectContainerController.SetIndustry( building );

      objectContainer.name = building.UnityID;
      objectContainer.GetComponent<tk2dUIItem>().OnClickUIItem += OnBuildingSelectionClicked;
    }
    /// <summary>
    /// The description is chosen from the building type and stays empty for a type not listed. If
    /// any reason is present, it is replaced by TOOLTIP_DETAILS; both non-empty branches assign
    /// that same key.
    /// </summary>
    private string GetBuildTooltipText( System.Type type, List<BrassInternals.GameLogic.BuildNotPossibleReasons> buildNotPossibleReasons ) {
      string tooltipText = string.Empty;
      // Description
      if( typeof( BrassInternals.CottonMill ).Equals( type ) ) {
        tooltipText = Language.Get( "TOOLTIP_BUILD_COTTON_MILL", "Game" );
      } else if( typeof( BrassInternals.Port ).Equals( type ) ) {
        tooltipText = Language.Get( "TOOLTIP_BUILD_PORT", "Game" );
      } else if( typeof( BrassInternals.CoalMine ).Equals( type ) ) {
        tooltipText = Language.Get( "TOOLTIP_BUILD_COAL_MINE", "Game" );
      } else if( typeof( BrassInternals.IronWorks ).Equals( type ) ) {
        tooltipText = Language.Get( "TOOLTIP_BUILD_IRON_WORKS", "Game" );
      } else if( typeof( BrassInternals.Shipyard ).Equals( type ) ) {
        tooltipText = Language.Get( "TOOLTIP_BUILD_SHIPYARD", "Game" );
      }

      if( buildNotPossibleReasons.Count == 0 ) {
      } else if( buildNotPossibleReasons.Contains( BrassInternals.GameLogic.BuildNotPossibleReasons.NO_CARD_AND_CANT_BUILD_WITH_TWO_ACTIONS ) || buildNotPossibleReasons.Contains( BrassInternals.GameLogic.BuildNotPossibleReasons.NO_CARD_BUT_CAN_BUILD_WITH_TWO_ACTIONS ) ) {
        tooltipText = Language.Get( "TOOLTIP_DETAILS", "Game" );
      } else {
        tooltipText = Language.Get( "TOOLTIP_DETAILS", "Game" );
      }

      return tooltipText;
    }

    private BrassInternals.Building GetBuilding( System.Type type ) {
      // Reads the current player's top building of the given type at the moment this is called.
      return BrassInternals.GameLogic.CurrentPlayer().GetTopBuilding( type );
    }

    private string GetConnectTooltipText( List<BrassInternals.GameLogic.BuildNotPossibleReasons> buildNotPossibleReasons ) {
      // An empty list means the link can be built, so the action tooltip is shown; otherwise the
      // details tooltip is shown.
      if( buildNotPossibleReasons.Count == 0 ) {
        return Language.Get( "TOOLTIP_CONNECT", "Game" );
      } else {
        return Language.Get( "TOOLTIP_DETAILS", "Game" );
      }
    }

    private string GetSellCottonSourceTooltipText( List<BrassInternals.GameLogic.SellCottonNotPossibleReasons> sellCottonNotPossibleReasons ) {
      if( sellCottonNotPossibleReasons.Count == 0 ) {
        return Language.Get( "TOOLTIP_SELL_COTTON_SOURCE", "Game" );
      } else {
        return Language.Get( "TOOLTIP_DETAILS", "Game" );
      }
    }

    /// <summary>
    /// For example, no reasons with isForDistantMarket true gives the market text, no reasons with
    /// it false gives the port text, and any reason gives the details text.
    /// </summary>
    private string GetSellCottonDestinationTooltipText( List<BrassInternals.GameLogic.SellCottonNotPossibleReasons> sellCottonNotPossibleReasons, bool isForDistantMarket ) {
      if( sellCottonNotPossibleReasons.Count == 0 && isForDistantMarket ) {
        return Language.Get( "TOOLTIP_SELL_COTTON_TO_MARKET", "Game" );
      } else if( sellCottonNotPossibleReasons.Count == 0 && !isForDistantMarket ) {
        return Language.Get( "TOOLTIP_SELL_COTTON_TO_PORT", "Game" );
      } else {
        return Language.Get( "TOOLTIP_DETAILS", "Game" );
      }
    }

    /// <summary>
    /// The parameter is not used; the upgrade tooltip is the same for every building.
    /// </summary>
    private string GetUpdateTooltipText( BrassInternals.Building building ) {
      return Language.Get( "TOOLTIP_UPGRADE", "Game" );
    }

    private void UpdateConnectionCounter() {
      // The token count is followed by an x; for example, 5 tokens shows as 5x.
      ConnectionCountText.text = "" + BrassInternals.GameLogic.CurrentPlayer().ConnectionTokens + "x";
      ConnectionCountIcon.SetSprite( UIHelper.GetConnectionIconImageName() );
    }

    private void ShowRemainingConnectionCounter() {
      ConnectionCounter.SetActive( true );
    }

    private void HideRemainingConnectionCounter() {
      ConnectionCounter.SetActive( false );
    }

    private void DestroyItemList() {
      // Unity's Destroy removes the objects at the end of the frame, so the children still appear
      // under ItemList until then.
      foreach( Transform child in ItemList.transform ) {
        Destroy( child.gameObject );
      }
    }

    /// <summary>
    /// The setup methods add items without clearing ItemList, so each new popup relies on this
    /// cleanup having run after the previous one was hidden.
    /// </summary>
    protected override void HidePopupComplete() {
      base.HidePopupComplete();
      DestroyItemList();
    }
    #endregion

    #region Public Classes
    /// <summary>
    /// Holds a tooltip text together with event args.
    /// </summary>
    private class Item {
      public string TooltipText { get; set; }
      public System.EventArgs EventArgs { get; set; }
    }

    /// <summary>
    /// Sent with BuildingSelectionClicked; the slot ID comes from setup and the building ID from
    /// the clicked container's name.
    /// </summary>
    public class BuildIndustrySelectionPopupControllerEventArgs : System.EventArgs {
      public string IndustryUnityID { get; set; }
      public string IndustrySlotUnityID { get; set; }
      public BuildIndustrySelectionPopupControllerEventArgs() {}
    }

    /// <summary>
    /// Sent with ConnectionSelectionClicked; Region1 and Region2 are set while the item is built,
    /// and ConnectionUnityID is set by SetupForBuildConnectionPopup.
    /// </summary>
    public class BuildConnectionSelectionPopupControllerEventArgs : System.EventArgs {
      public string ConnectionUnityID { get; set; }
      public string Region1 { get; set; }
      public string Region2 { get; set; }
      public BuildConnectionSelectionPopupControllerEventArgs() {}
    }

    /// <summary>
    /// Shared by both sell-cotton events; PortUnityID holds the destination building's ID even when
    /// IsToDistantMarket is true.
    /// </summary>
    public class SellCottonSelectionPopupControllerEventArgs : System.EventArgs {
      public string CottonMillUnityID { get; set; }
      public string PortUnityID { get; set; }
      public bool IsToDistantMarket { get; set; }
      public SellCottonSelectionPopupControllerEventArgs() {}
    }
    #endregion
  }
}

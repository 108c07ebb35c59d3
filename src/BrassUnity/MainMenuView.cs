/*
 * Acts as the Unity-side view for the main menu scene: it finds its child and scene objects,
 * routes button clicks and list-item events to a MainMenuPresenter, and carries out the
 * presenter's show, hide, animate and scene-change requests. Awake runs the setup in a fixed
 * order. Object lookups come first, because every later step reads those fields. The presenter is
 * created last and then initialised. Most public On... methods only forward to the presenter. The
 * Show/Hide methods delegate to sub-views, popup controllers or HOTween tweens. Game launches go
 * through the loading screen's ChangeScene with a callback into GameSaveManager.
 */
using BrassInternals;
using Holoville.HOTween;
using System;
using System.Collections.Generic;
using UnityEngine;
using Action = System.Action;

namespace BrassUnity
{
    public class MainMenuView : MonoBehaviour, IMainMenuView
    {
        /// <summary>
        /// Created at the end of Awake with this view passed in; every forwarding handler below
        /// dereferences it, so none of them may run before Awake finishes.
        /// </summary>
        private MainMenuPresenter Presenter;

        /// <summary>
        /// This and the other object fields below are assigned only by PrepareReferences from fixed
        /// hierarchy paths.
        /// </summary>
        private LoadingScreenComponent LoadingScreenController;

        private GenericPopupController BetaWarningPopup;

        private GameObject FeedbackButton;

        private GameObject DebugTestGameSavesButton;

        private GameObject DebugTestGameSavesPanel;

        private GameObject Splash;

        private FadeController FadeController;

        private GameObject Background;

        private GameObject Barge;

        private GameObject Wilhelm;

        private GameObject BrassLogo;

        private GameObject MainMenu;

        private OfflineGameView OfflineGameView;

        private OnlineGameView OnlineGameView;

        private HelpAndTutorialView HelpAndTutorialView;

        private SettingsView SettingsView;

        private CreditsView CreditsView;

        private RulebookView RulebookView;

        private NewOfflineGameSetupView NewOfflineGameSetupView;

        private NewOnlineGameSetupView NewOnlineGameSetupView;

        private LoginView LoginView;

        private ConnectingView ConnectingView;

        private JoinOnlineGameView JoinOnlineGameView;

        private InfoPopupController InfoPopupController;

        private QuestionPopupController QuestionPopupController;

        private KeyboardInputManager KeyboardInputManager;

        /// <summary>
        /// Order matters here: the lookups must precede everything else, and the escape action and
        /// event subscriptions only read Presenter when they fire, so registering them before the
        /// presenter exists is fine as long as nothing fires inside Awake.
        /// </summary>
        private void Awake()
        {
            PrepareReferences();
            ConfigureMenuForCurrentPlatform();
            // An escape press that no other handler consumes is treated exactly like the on-screen
            // back button.
            KeyboardInputManager.RegisterUnhandledEscapeKeyAction(delegate
            {
                Presenter.OnBackClicked();
            });
            LoadingScreenController.FadeOut();
            EnableUIDelegates();
            Presenter = new MainMenuPresenter(this);
            Presenter.Init();
        }

        /// <summary>
        /// Unsubscribes the same handlers EnableUIDelegates added, so destroyed views don't keep
        /// calling into this component.
        /// </summary>
        private void OnDestroy()
        {
            DisableUIDelegates();
        }

        public void OnBackgroundTouched()
        {
            Presenter.OnBackgroundTouched();
        }

        public void OnBetaWarningPopupClicked()
        {
            Presenter.OnBetaWarningPopupClicked();
        }

        public void OnDebugTestGameSavesShow()
        {
        }

        public void OnDebugTestGameSavesHide()
        {
        }

        public void OnHackAllMenus()
        {
        }

        public void OnOfflinePlayClicked()
        {
            Presenter.OnOfflinePlayClicked();
        }

        public void OnOnlinePlayClicked()
        {
            Presenter.OnOnlinePlayClicked();
        }

        public void OnHelpAndTutorialClicked()
        {
            Presenter.OnHelpAndTutorialClicked();
        }

        /// <summary>
        /// Skips the presenter and goes straight to the native platform's leaderboard screen.
        /// </summary>
        public void OnAchievementsClicked()
        {
            World.Instance.NativePlatform.ShowLeaderboards();
        }

        public void OnSettingsClicked()
        {
            Presenter.OnSettingsClicked();
        }

        public void OnCreditsClicked()
        {
            Presenter.OnCreditsClicked();
        }

        public void OnRulebookClicked()
        {
            Presenter.OnRulebookClicked();
        }

        public void OnNewOfflineGameClicked()
        {
            Presenter.OnNewOfflineGameClicked();
        }

        /// <summary>
        /// Reads the player list from the setup view at click time, so the presenter gets whatever
        /// the form holds at that moment.
        /// </summary>
        public void OnNewOfflineGameCreateClicked()
        {
            Player[] players = NewOfflineGameSetupView.GetPlayers();
            Presenter.OnNewOfflineGameCreateClicked(players);
        }

        public void OnResumeOfflineGameClicked()
        {
            Presenter.OnResumeOfflineGameClicked();
        }

        public void OnPlayTutorialFromOfflineGameViewClicked()
        {
            Presenter.OnPlayTutorialFromOfflineGameViewClicked();
        }

        /// <summary>
        /// Handled here without the presenter: it logs both a start and an end event at once, then
        /// hands an external URL to the OS instead of loading a chapter.
        /// </summary>
        public void OnPlayTutorialChapter00Clicked()
        {
            Analytics.LogEvent("GameStarted", "Tutorial/Video");
            Analytics.LogEvent("GameEnded", "FinishTutorial");
            Application.OpenURL("https://www.youtube.com/watch?v=3MyM_z5hGjc");
        }

        /// <summary>
        /// The chapter buttons map to zero-based indices, so chapter N passes N-1 (chapter 01 sends
        /// 0, chapter 07 sends 6).
        /// </summary>
        public void OnPlayTutorialChapter01Clicked()
        {
            Presenter.OnPlayTutorialChapterClicked(0);
        }

        public void OnPlayTutorialChapter02Clicked()
        {
            Presenter.OnPlayTutorialChapterClicked(1);
        }

        public void OnPlayTutorialChapter03Clicked()
        {
            Presenter.OnPlayTutorialChapterClicked(2);
        }

        public void OnPlayTutorialChapter04Clicked()
        {
            Presenter.OnPlayTutorialChapterClicked(3);
        }

        public void OnPlayTutorialChapter05Clicked()
        {
            Presenter.OnPlayTutorialChapterClicked(4);
        }

        public void OnPlayTutorialChapter06Clicked()
        {
            Presenter.OnPlayTutorialChapterClicked(5);
        }

        public void OnPlayTutorialChapter07Clicked()
        {
            Presenter.OnPlayTutorialChapterClicked(6);
        }

        public void OnBackClicked()
        {
            Presenter.OnBackClicked();
        }

        /// <summary>
        /// Both fields are read from the login form when the button is pressed; no trimming or
        /// validation happens here.
        /// </summary>
        public void OnLoginClicked()
        {
            Presenter.OnLoginClicked(LoginView.EmailEditBox.Text, LoginView.PasswordEditBox.Text);
        }

        public void OnRegisterClicked()
        {
            Presenter.OnRegisterClicked(LoginView.EmailEditBox.Text, LoginView.PasswordEditBox.Text);
        }

        /// <summary>
        /// Only the email box is used; the password field is ignored for a reset.
        /// </summary>
        public void OnResetPasswordClicked()
        {
            Presenter.OnResetPasswordClicked(LoginView.EmailEditBox.Text);
        }

        public void OnLogoutClicked()
        {
            Presenter.OnLogoutClicked();
        }

        public void OnNewOnlineGameClicked()
        {
            Presenter.OnNewOnlineGameClicked();
        }

        public void OnNewOnlineGameCreateClicked()
        {
            OnlineGame game = NewOnlineGameSetupView.GetGame();
            Presenter.OnNewOnlineGameCreateClicked(game);
        }

        /// <summary>
        /// Reuses NewOnlineGameSetupView, the same form that creating a game uses;
        /// ShowJoinOnlineGameCreateMenu configures it for joining before it is shown.
        /// </summary>
        public void OnJoinOnlineGameCreateClicked()
        {
            OnlineGame game = NewOnlineGameSetupView.GetGame();
            Presenter.OnJoinOnlineGameCreateClicked(game);
        }

        public void OnJoinOnlineGameClicked()
        {
            Presenter.OnJoinOnlineGameClicked();
        }

        public void OnLeaveOnlineGameClicked()
        {
            Presenter.OnLeaveOnlineGameClicked();
        }

        /// <summary>
        /// Makes the splash visible by restoring its scale, then starts the coroutine that ends it.
        /// </summary>
        public void ShowSplashScreen()
        {
            Splash.transform.localScale = Vector3.one;
            StartCoroutine(HideSplashScreenCoroutine());
        }

        /// <summary>
        /// Timeline: the splash stays for 2 seconds, then the fade runs for 1 second. Only in the
        /// fade's callback is the splash deactivated and the presenter told, so
        /// SplashAnimationComplete arrives no earlier than about 3 seconds after ShowSplashScreen.
        /// </summary>
        private System.Collections.IEnumerator HideSplashScreenCoroutine()
        {
            yield return new WaitForSeconds(2f);

            FadeController.FadeIn(1f, delegate
            {
                Splash.SetActive(false);
                Presenter.SplashAnimationComplete();
                // A zero-length fade-out removes the fade at once, revealing the scene behind the
                // now-inactive splash.
                FadeController.FadeOut(0f);
            });
        }

        /// <summary>
        /// Toggles only the Collider component; the Background object stays visible either way.
        /// </summary>
        public void EnableBackgroundTouch()
        {
            Background.GetComponent<Collider>().enabled = true;
        }

        public void DisableBackgroundTouch()
        {
            Background.GetComponent<Collider>().enabled = false;
        }

        /// <summary>
        /// The Background position and scale tweens use absolute targets (relative flag false) and
        /// share the same duration. Only the scale tween's completion notifies the presenter, via
        /// BackgroundAnimationComplete.
        /// </summary>
        public void StartBackgroundAnimation()
        {
            HOTween.To(Background.transform, GameUIProperties.MainMenuBackgroundAnimationDuration, new TweenParms().Prop("localPosition", new Vector3(0f, 0f, 1f), false).Ease(EaseType.EaseInOutQuad));
            HOTween.To(Background.transform, GameUIProperties.MainMenuBackgroundAnimationDuration, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f), false).Ease(EaseType.EaseInOutQuad).OnComplete(BackgroundAnimationComplete));
            Bounds cameraBounds = UIHelper.GetCameraBounds();
            // Places the object past the right edge of the camera bounds and at the bottom edge.
            // For example, with extents (640, 360) it starts at (1305, -360, -1).
            Wilhelm.transform.localPosition = new Vector3(cameraBounds.extents.x + 665f, cameraBounds.extents.y * -1f, -1f);
            // This tween waits half the duration, then slides in over the other half. Its end x is
            // clamped to at least 496: extents.x 640 gives 624, while extents.x 480 gives 496
            // rather than 464.
            HOTween.To(Wilhelm.transform, GameUIProperties.MainMenuBackgroundAnimationDuration / 2f, new TweenParms().Delay(GameUIProperties.MainMenuBackgroundAnimationDuration / 2f).Prop("localPosition", new Vector3(Mathf.Max(496f, cameraBounds.extents.x - 16f), cameraBounds.extents.y * -1f, -1f), false).Ease(EaseType.EaseInOutQuad));
            // An endless 60-second linear drift that restarts from the start position on each
            // loop.
            HOTween.To(Barge.transform, 60f, new TweenParms().Prop("localPosition", new Vector3(-380f, -460f, -0.2f), false).Ease(EaseType.Linear).Loops(-1, LoopType.Restart));
            // The true flag makes Vector3.one an offset, so each 60-second loop grows the scale by
            // 1 on every axis and then snaps back on restart.
            HOTween.To(Barge.transform, 60f, new TweenParms().Prop("localScale", Vector3.one, true).Ease(EaseType.Linear).Loops(-1, LoopType.Restart));
        }

        /// <summary>
        /// Only tweens targeting Background and Wilhelm are sped up, so the endless Barge loops
        /// keep their normal pace.
        /// </summary>
        public void SpeedUpBackgroundAnimation()
        {
            List<Tweener> list = HOTween.GetTweenersByTarget(Background.transform, false);
            list.AddRange(HOTween.GetTweenersByTarget(Wilhelm.transform, false));

            foreach (Tweener item in list)
            {
                // A time scale of 4 plays the rest four times faster. With 6 seconds left, the
                // tweens finish in 1.5 seconds, and BackgroundAnimationComplete reaches the
                // presenter that much sooner.
                item.timeScale = 4f;
            }
        }

        /// <summary>
        /// Hides just the feedback button and the two popups; the slide-in menu views are not
        /// touched.
        /// </summary>
        public void HideAllMenus()
        {
            HideFeedbackButton();
            HideBetaWarningPopup();
            HideWhatIsNewPopup();
        }

        public void ShowFeedbackButton()
        {
            FeedbackButton.SetActive(value: true);
        }

        public void HideFeedbackButton()
        {
            FeedbackButton.SetActive(value: false);
        }

        public void ShowBetaWarningPopup()
        {
            BetaWarningPopup.ShowPopup();
        }

        public void HideBetaWarningPopup()
        {
            BetaWarningPopup.HidePopup();
        }

        public void ShowWhatIsNewPopup()
        {
            // Each newline in the localized text becomes a separate popup item, so "A\nB" produces
            // two lines. Its close callback only hides the popup.
            string[] strArray = Language.Get("WHATS_NEW_POPUP_TEXT", "MainMenu").Split('\n');
            InfoPopupController.SetupForCustomPopup(Language.Get("WHATS_NEW_POPUP_TITLE", "MainMenu"), new List<string>(strArray), delegate
            {
                HideWhatIsNewPopup();
            });
        }

        public void HideWhatIsNewPopup()
        {
            InfoPopupController.HidePopup();
        }

        public void ShowMainMenu()
        {
            // The logo moves vertically to y = 270, keeping its x and z. The menu then follows 0.2
            // seconds later, sliding horizontally to x = -300 while keeping its y and z.
            HOTween.To(BrassLogo.transform, GameUIProperties.MainMenuSlideTime, new TweenParms().Prop("localPosition", new Vector3(BrassLogo.transform.localPosition.x, 270f, BrassLogo.transform.localPosition.z), false).Ease(EaseType.EaseOutQuad));
            HOTween.To(MainMenu.transform, GameUIProperties.MainMenuSlideTime, new TweenParms().Delay(0.2f).Prop("localPosition", new Vector3(-300f, MainMenu.transform.localPosition.y, MainMenu.transform.localPosition.z), false).Ease(EaseType.EaseOutQuad));
            DebugTestGameSavesButton.SetActive(value: false);
        }

        public void HideMainMenu()
        {
            // Unlike ShowMainMenu, this deactivates the object outright rather than tweening it.
            MainMenu.SetActive(value: false);
            DebugTestGameSavesButton.SetActive(value: false);
        }

        public void ShowOfflineGameMenuBySlidingFromLeft(bool isResumeGameActive)
        {
            OfflineGameView.ShowPopupBySlidingFromLeft(isResumeGameActive);
        }

        public void ShowOfflineGameMenuByResizeFromButton(bool isResumeGameActive)
        {
            OfflineGameView.ShowPopup(isResumeGameActive);
        }

        public void HideOfflineGameMenuBySlidingToLeft()
        {
            OfflineGameView.HidePopupBySlidingToLeft();
        }

        public void HideOfflineGameMenuByResizeToButton()
        {
            OfflineGameView.HidePopup();
        }

        public void ShowNewOfflineGameCreateMenu()
        {
            NewOfflineGameSetupView.ShowPopupBySlidingFromRight();
        }

        public void HideNewOfflineGameCreateMenu()
        {
            NewOfflineGameSetupView.HidePopupBySlidingToRight();
        }

        /// <summary>
        /// Confirming tells the presenter before the popup is hidden; cancelling only hides it, and
        /// the presenter hears nothing.
        /// </summary>
        public void ShowSavedGameOverridePopup()
        {
            QuestionPopupController.SetupForSavedGameOverridePopup(delegate
            {
                Presenter.OnSavedGameOverrideClicked();
                QuestionPopupController.HidePopup();
            }, QuestionPopupController.HidePopup);
        }

        /// <summary>
        /// The players array is captured by the callback and handed to GameSaveManager through the
        /// loading screen's scene change to "GameScene". ResumeOfflineGame, StartTutorialGame and
        /// LaunchOnlineGame follow the same pattern.
        /// </summary>
        public void StartNewOfflineGame(Player[] players)
        {
            LoadingScreenController.ChangeScene("GameScene", true, delegate
            {
                GameSaveManager.StartNewGame(players);
            });
        }

        public void ResumeOfflineGame()
        {
            LoadingScreenController.ChangeScene("GameScene", true, delegate
            {
                GameSaveManager.ResumeLastGame();
            });
        }

        public void StartTutorialGame(int chapterIndex)
        {
            LoadingScreenController.ChangeScene("GameScene", true, delegate
            {
                GameSaveManager.StartTutorialGame(chapterIndex);
            });
        }

        public void StartDebugTestGameSave(string saveName)
        {
        }

        public void ShowFirstPlayTutorialPopup()
        {
            // The accept action goes straight to the presenter method, and dismissing just hides
            // the popup.
            QuestionPopupController.SetupForFirstPlayTutorialPopup(Presenter.OnFirstPlayTutorialClicked, QuestionPopupController.HidePopup);
        }

        public void ShowAllowForPushNotificationQuestionPopup()
        {
            // Accepting goes through AllowForPushNotificationOkClickedHandler. Closing hides the
            // popup first and then informs the presenter.
            QuestionPopupController.SetupForAllowPushNotificationPopup(AllowForPushNotificationOkClickedHandler, delegate
            {
                QuestionPopupController.HidePopup();
                Presenter.AllowForPushNotificationCloseClicked();
            });
        }

        /// <summary>
        /// Uses the same accept and close handlers as the push-notification question, so the
        /// presenter gets the same calls from either popup.
        /// </summary>
        public void ShowAllowForEmailNotificationQuestionPopup()
        {
            QuestionPopupController.SetupForAllowEmailNotificationPopup(AllowForPushNotificationOkClickedHandler, delegate
            {
                QuestionPopupController.HidePopup();
                Presenter.AllowForPushNotificationCloseClicked();
            });
        }

        public void HideAllowForPushNotificationQuestionPopup()
        {
            QuestionPopupController.HidePopup();
        }

        public void ShowPleaseEnablePushNotificationInfoPopup()
        {
            // Built as a single-item list with no close callback passed here.
            InfoPopupController.SetupForCustomPopup(Language.Get("ENABLE_PUSH_NOTIFICATION_POPUP_TITLE", "MainMenu"), new List<string>(new string[]
            {
                Language.Get("ENABLE_PUSH_NOTIFICATION_POPUP_INFO", "MainMenu")
            }));
        }

        public void HidePleaseEnablePushNotificationInfoPopup()
        {
            InfoPopupController.HidePopup();
        }

        public void ShowOnlineGameMenuBySlidingFromRight()
        {
            OnlineGameView.ShowPopupBySlidingFromRight();
        }

        public void ShowOnlineGameMenuBySlidingFromLeft()
        {
            OnlineGameView.ShowPopupBySlidingFromLeft();
        }

        public void HideOnlineGameMenuByResizeToButton()
        {
            OnlineGameView.HidePopup();
        }

        public void HideOnlineGameMenuBySlidingToLeft()
        {
            OnlineGameView.HidePopupBySlidingToLeft();
        }

        /// <summary>
        /// The connecting overlay is hidden first, so the login form isn't left under it. The
        /// onComplete action is passed through to LoginView untouched.
        /// </summary>
        public void ShowLoginView(string login, string password, Action onComplete)
        {
            HideConnectingOverlay();
            LoginView.ShowPopup(login, password, onComplete);
        }

        public void HideLoginViewByRescaleToButton()
        {
            LoginView.HidePopup();
        }

        public void HideLoginViewBySlidingToLeft()
        {
            LoginView.HidePopupBySlidingToLeft();
        }

        public void ShowConnectingOverlay()
        {
            ConnectingView.ShowPopup();
        }

        public void HideConnectingOverlay()
        {
            ConnectingView.HidePopup();
        }

        public void ShowInfoPopup(string errorTitle, List<string> items)
        {
            InfoPopupController.SetupForCustomPopup(errorTitle, items);
        }

        public void HideInfoPopup()
        {
            InfoPopupController.HidePopup();
        }

        public void ShowPlayerOnlineGamesMenu()
        {
            OnlineGameView.ShowPlayerGames();
        }

        public void HidePlayerOnlineGamesMenu()
        {
            OnlineGameView.HidePlayerGames();
        }

        public void UpdatePlayerOnlineGamesMenu(List<OnlineGame> playerGames)
        {
            OnlineGameView.SetOnlineGameList(playerGames);
        }

        public void ShowNewOnlineGameCreateMenu()
        {
            // The shared setup form must be configured for a new game before it slides in, because
            // the join and configure flows reuse the same view with other setups.
            NewOnlineGameSetupView.SetupForNewNetworkGame();
            NewOnlineGameSetupView.ShowPopupBySlidingFromRight();
        }

        public void HideNewOnlineGameCreateMenu()
        {
            NewOnlineGameSetupView.HidePopupBySlidingToRight();
        }

        public void ShowLeaveGameMenu()
        {
            OnlineGameView.ShowLeaveGame();
        }

        public void HideLeaveGameMenu()
        {
            OnlineGameView.HideLeaveGame();
        }

        /// <summary>
        /// Removes the game from OnlineGameView's list. The presenter learns that leaving finished
        /// through OnlineGameDeletedHandler when OnlineGameView raises OnlineGameDeleted.
        /// </summary>
        public void LeaveOnlineGame(OnlineGame game)
        {
            OnlineGameView.DeleteGame(game);
        }

        public void ShowJoinGameMenuBySlidingFromRight()
        {
            JoinOnlineGameView.ShowPopupBySlidingFromRight();
        }

        public void ShowJoinGameMenuBySlidingFromLeft()
        {
            JoinOnlineGameView.ShowPopupBySlidingFromLeft();
        }

        public void HideJoinGameMenuBySlidingToRight()
        {
            JoinOnlineGameView.HidePopupBySlidingToRight();
        }

        public void HideJoinGameMenuBySlidingToLeft()
        {
            JoinOnlineGameView.HidePopupBySlidingToLeft();
        }

        public void UpdateJoinOnlineGamesList(List<OnlineGame> openGames)
        {
            JoinOnlineGameView.SetOnlineGameList(openGames);
        }

        /// <summary>
        /// Configures the shared setup form with the chosen game before showing it, so
        /// OnJoinOnlineGameCreateClicked later reads that game back from the form.
        /// </summary>
        public void ShowJoinOnlineGameCreateMenu(OnlineGame onlineGame)
        {
            NewOnlineGameSetupView.SetupForJoinNetworkGame(onlineGame);
            NewOnlineGameSetupView.ShowPopupBySlidingFromRight();
        }

        public void HideJoinOnlineGameCreateMenu()
        {
            NewOnlineGameSetupView.HidePopupBySlidingToRight();
        }

        public void LaunchOnlineGame(OnlineGame game)
        {
            LoadingScreenController.ChangeScene("GameScene", true, delegate
            {
                GameSaveManager.LaunchOnlineGame(game);
            });
        }

        /// <summary>
        /// A third configuration of the same shared form; whichever Setup call ran last decides
        /// what GetGame returns.
        /// </summary>
        public void ShowOnlineGameConfigurationMenu(OnlineGame game)
        {
            NewOnlineGameSetupView.SetupForConfigureGame(game);
            NewOnlineGameSetupView.ShowPopupBySlidingFromRight();
        }

        public void HideOnlineGameConfigurationMenu()
        {
            NewOnlineGameSetupView.HidePopupBySlidingToRight();
        }

        public void ShowHelpAndTutorialMenuBySlidingFromRight()
        {
            HelpAndTutorialView.ShowPopupBySlidingFromRight();
        }

        public void ShowHelpAndTutorialMenuBySlidingFromLeft()
        {
            HelpAndTutorialView.ShowPopupBySlidingFromLeft();
        }

        public void ShowHelpAndTutorialMenuByResizeFromButton()
        {
            HelpAndTutorialView.ShowPopup();
        }

        public void HideHelpAndTutorialMenuBySlidingToRight()
        {
            HelpAndTutorialView.HidePopupBySlidingToRight();
        }

        public void HideHelpAndTutorialMenuBySlidingToLeft()
        {
            HelpAndTutorialView.HidePopupBySlidingToLeft();
        }

        public void HideHelpAndTutorialMenuByResizeToButton()
        {
            HelpAndTutorialView.HidePopup();
        }

        public void ShowSettingsMenu()
        {
            SettingsView.ShowPopup();
        }

        public void HideSettingsMenu()
        {
            SettingsView.HidePopup();
        }

        public void ShowCreditsMenu()
        {
            CreditsView.ShowPopup();
        }

        public void HideCreditsMenu()
        {
            CreditsView.HidePopup();
        }

        public void ShowRulebookMenu()
        {
            RulebookView.ShowPopupBySlidingFromRight();
        }

        public void HideRulebookMenu()
        {
            RulebookView.HidePopupBySlidingToRight();
        }

        /// <summary>
        /// Confirming quits the application. Cancelling is routed through the presenter's back
        /// handler, the same path as escape, so the presenter decides how to close the popup.
        /// </summary>
        public void ShowExitGameMenu()
        {
            QuestionPopupController.SetupForExitGamePopup(delegate
            {
                Application.Quit();
            }, delegate
            {
                Presenter.OnBackClicked();
            });
        }

        public void HideExitGameMenu()
        {
            QuestionPopupController.HidePopup();
        }

        /// <summary>
        /// Subscribed to InfoPopupController.CloseClicked in EnableUIDelegates; it fires for every
        /// info popup shown through that controller.
        /// </summary>
        public void InfoPopupCloseClickedHandler()
        {
            Presenter.InfoPopupCloseClicked();
        }

        public void InfoPopupCloseCompleteHandler(bool wasCanceled)
        {
        }

        public void AllowForPushNotificationOkClickedHandler()
        {
            Presenter.AllowForPushNotificationOkClicked();
        }

        /// <summary>
        /// Each list item GameObject carries an OnlineGameListItemController whose Game is passed
        /// to the presenter. The two handlers below do the same for deleted and joined items.
        /// </summary>
        public void OnlineGameStartedHandler(GameObject onlineGameListItem)
        {
            OnlineGame game = onlineGameListItem.GetComponent<OnlineGameListItemController>().Game;
            Presenter.OnLaunchOnlineGame(game);
        }

        public void OnlineGameDeletedHandler(GameObject onlineGameListItem)
        {
            OnlineGame game = onlineGameListItem.GetComponent<OnlineGameListItemController>().Game;
            Presenter.OnLeaveOnlineGameCompleted(game);
        }

        public void OnlineGameJoinedHandler(GameObject onlineGameListItem)
        {
            OnlineGame game = onlineGameListItem.GetComponent<OnlineGameListItemController>().Game;
            Presenter.OnJoinOnlineGameSelected(game);
        }

        /// <summary>
        /// Scene-wide objects are found by absolute path with GameObject.Find, and everything else
        /// with transform.Find relative to this object. If a path is renamed, Find returns null and
        /// the chained GetComponent or gameObject access throws, which aborts Awake.
        /// </summary>
        private void PrepareReferences()
        {
            LoadingScreenController = GameObject.Find("00_Scene/LoadingScreen").GetComponent<LoadingScreenComponent>();
            BetaWarningPopup = transform.Find("99. Helpers/BetaWarningPopup").GetComponent<GenericPopupController>();
            FeedbackButton = transform.Find("99. Helpers/FeedbackButton").gameObject;
            Background = transform.Find("Background").gameObject;
            Barge = transform.Find("Background/Barge").gameObject;
            Wilhelm = transform.Find("Wilhelm").gameObject;
            FadeController = GameObject.Find("00_Scene/LoadingScreen/FadeObject").GetComponent<FadeController>();
            Splash = transform.Find("Splash").gameObject;
            BrassLogo = transform.Find("BrassLogo").gameObject;
            DebugTestGameSavesButton = transform.Find("99. Helpers/DebugTestGameSavesButton").gameObject;
            DebugTestGameSavesPanel = transform.Find("99. Helpers/Canvas/DebugTestGameSavesPanel").gameObject;
            MainMenu = transform.Find("01. Level/MainMenuView").gameObject;
            OfflineGameView = transform.Find("02. Level/OfflineGameView").GetComponent<OfflineGameView>();
            OnlineGameView = transform.Find("02. Level/OnlineGameView").GetComponent<OnlineGameView>();
            LoginView = transform.Find("02. Level/LoginView").GetComponent<LoginView>();
            ConnectingView = transform.Find("02. Level/ConnectingView").GetComponent<ConnectingView>();
            HelpAndTutorialView = transform.Find("02. Level/HelpAndTutorialView").GetComponent<HelpAndTutorialView>();
            SettingsView = transform.Find("02. Level/SettingsView").GetComponent<SettingsView>();
            CreditsView = transform.Find("02. Level/CreditsView").GetComponent<CreditsView>();
            RulebookView = transform.Find("02. Level/RulebookView").GetComponent<RulebookView>();
            NewOfflineGameSetupView = transform.Find("03. Level/NewOfflineGameSetupView").GetComponent<NewOfflineGameSetupView>();
            NewOnlineGameSetupView = transform.Find("03. Level/NewOnlineGameSetupView").GetComponent<NewOnlineGameSetupView>();
            JoinOnlineGameView = transform.Find("03. Level/JoinOnlineGameView").GetComponent<JoinOnlineGameView>();
            InfoPopupController = transform.Find("99. Helpers/InfoPopup").GetComponent<InfoPopupController>();
            QuestionPopupController = transform.Find("99. Helpers/QuestionPopup").GetComponent<QuestionPopupController>();
            KeyboardInputManager = GameObject.Find("00_Scene/KeyboardInputManager").GetComponent<KeyboardInputManager>();
        }

        /// <summary>
        /// These five subscriptions are the only event wiring. Any new subscription must be
        /// mirrored in DisableUIDelegates.
        /// </summary>
        private void EnableUIDelegates()
        {
            InfoPopupController.CloseClicked += new GenericPopupController.CloseClickedHandler(InfoPopupCloseClickedHandler);
            InfoPopupController.CloseComplete += InfoPopupCloseCompleteHandler;
            OnlineGameView.OnlineGameStarted += new OnlineGameView.OnlineGameStartedHandler(OnlineGameStartedHandler);
            OnlineGameView.OnlineGameDeleted += new OnlineGameView.OnlineGameDeletedHandler(OnlineGameDeletedHandler);
            JoinOnlineGameView.OnlineGameJoined += new JoinOnlineGameView.OnlineGameJoinedHandler(OnlineGameJoinedHandler);
        }

        private void DisableUIDelegates()
        {
            // Removing a freshly built delegate works because C# delegate equality compares the
            // target and method, not the instance.
            InfoPopupController.CloseClicked -= new GenericPopupController.CloseClickedHandler(InfoPopupCloseClickedHandler);
            InfoPopupController.CloseComplete -= InfoPopupCloseCompleteHandler;
            OnlineGameView.OnlineGameStarted -= new OnlineGameView.OnlineGameStartedHandler(OnlineGameStartedHandler);
            OnlineGameView.OnlineGameDeleted -= new OnlineGameView.OnlineGameDeletedHandler(OnlineGameDeletedHandler);
            JoinOnlineGameView.OnlineGameJoined -= new JoinOnlineGameView.OnlineGameJoinedHandler(OnlineGameJoinedHandler);
        }

        /// <summary>
        /// Passed as the OnComplete of the Background scale tween in StartBackgroundAnimation.
        /// </summary>
        private void BackgroundAnimationComplete()
        {
            Presenter.BackgroundAnimationComplete();
        }

        /// <summary>
        /// Always shows the Mobile button set and hides the PC one, with no platform check;
        /// MainMenu must already be assigned, so this runs after PrepareReferences.
        /// </summary>
        private void ConfigureMenuForCurrentPlatform()
        {
            MainMenu.transform.Find("PC").gameObject.SetActive(value: false);
            MainMenu.transform.Find("Mobile").gameObject.SetActive(value: true);
        }
    }
}

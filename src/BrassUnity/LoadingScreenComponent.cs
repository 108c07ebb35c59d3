/*
 * Drives a loading overlay built from child objects named FadeObject, LoadingText and TipText,
 * found in Awake. ChangeScene kills all HOTween tweens, fades the overlay in over one second and
 * shows a random tip, then a coroutine waits, optionally shows the loading text, runs the caller's
 * action and loads the target level. On Start the overlay begins opaque black with its collider
 * enabled and shows the stored tip; FadeOut later hides the texts and clears it.
 */
using UnityEngine;
using System.Collections;

namespace BrassUnity
{
	public class LoadingScreenComponent: MonoBehaviour 
	{
		// Components
		FadeController FadeController; 
		GameObject LoadingText;
		tk2dTextMesh tipText;
		
		// Fields
		string targetScene;
		bool useLoadingText;
		PreChangeSceneAction preChangeSceneAction;
		/// <summary>
		/// Static, so the tip picked before a scene change is still the one shown by the next
		/// scene's loading screen.
		/// </summary>
		private static int tipIndex = 0;
		
		private const string tipSheet = "Tips";
		private const string tipKeyPrefix = "TIP_";
		private const int tipsCount = 12;
		
		bool disableFadeOut;
		
		public delegate void PreChangeSceneAction();
		
		private void Awake()
		{
			PrepareReferences();
		}
		
		private void Start()
		{
			if (!disableFadeOut)
			{
				ShowTip();
				FadeController.SetColor(new Color(0f, 0f, 0f, 1.0f));
				FadeController.gameObject.GetComponent<Collider>().enabled = true;
				StartCoroutine (FadeInCoroutine());
				LoadingText.GetComponent<tk2dTextMesh>().text = Language.Get("RULES_SUMMARY_TOUCH_TO_CONTINUE", "Rulebook");
			}
		}
		
		/// <summary>
		/// Must run before Start to skip the opening overlay; it also stops FadeOut from fading.
		/// </summary>
		public void DisableFadeOut()
		{
			disableFadeOut = true;
		}
		
		public void ChangeScene(string targetScene, bool useLoadingText, PreChangeSceneAction preChangeSceneAction)
		{
			this.targetScene = targetScene;
			this.useLoadingText = useLoadingText;
			this.preChangeSceneAction = preChangeSceneAction;
			
			Holoville.HOTween.HOTween.Kill ();	
			FadeController.FadeIn(1.0f);
			
			RandomizeTip();
			ShowTip();
			
			StartCoroutine (ChangeSceneCoroutine());
		}
		
		public void FadeOut()
		{
			LoadingText.SetActive(false);
			tipText.gameObject.SetActive(false);
			if (!disableFadeOut)
			{
				StartCoroutine (FadeOutCoroutine());
			}
		}
		
		void PrepareReferences()
		{
			FadeController = gameObject.transform.Find("FadeObject").GetComponent<FadeController>();
			LoadingText = gameObject.transform.Find("LoadingText").gameObject;
			tipText = transform.Find("TipText").GetComponent<tk2dTextMesh>();
		}
		
		IEnumerator ChangeSceneCoroutine()
		{
			yield return new WaitForSeconds(GameUIProperties.FadeOutDurationBetweenScenes);
			
			if (useLoadingText)
			{
				LoadingText.SetActive(true);
				LoadingText.GetComponent<tk2dTextMesh>().text = Language.Get("LOADING", "General");
				tipText.gameObject.SetActive(true);
			}
			
			yield return new WaitForSeconds(0.01f);
			// The action is called without a null check, so a null delegate throws here and the
			// level is not loaded.
			preChangeSceneAction();
			Application.LoadLevel(targetScene);
		}
		
		IEnumerator FadeOutCoroutine()
		{
			yield return new WaitForSeconds(0.2f);		// We wait for Unity async load to free up resources
			LoadingText.SetActive(false);
			tipText.gameObject.SetActive(false);
			FadeController.FadeOut(0f);
		}
		
		IEnumerator FadeInCoroutine()
		{
			yield return new WaitForEndOfFrame ();
			FadeController.gameObject.GetComponent<Collider>().enabled = true;
		}
		
		void RandomizeTip()
		{
			System.Random rnd = new System.Random();
			// Next(12) returns 0 to 11, so keys run from TIP_0 to TIP_11.
			tipIndex = rnd.Next(tipsCount);
		}
		
		void ShowTip()
		{
			string key = tipKeyPrefix + tipIndex;
			tipText.text = Language.Get(key, tipSheet);
		}
	}
}

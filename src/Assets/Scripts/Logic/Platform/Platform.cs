/*
 * At startup, copies the bundled new-game and tutorial state files from Unity resources into the
 * writable persistent data directory.
 */
using System;
using System.Text;
using System.IO;
using BrassInternals;

namespace BrassInternals
{
	
	public class Platform
    {
    	public Platform()
    	{

    	}

		public static void Init()
		{
			Log.Debug("Init()");
            CopyResourceToRwDir(GameLogicProperties.NewGameStateFileName);
            CopyResourceToRwDir(GameLogicProperties.TutorialChapter01GameStateFileName);
            CopyResourceToRwDir(GameLogicProperties.TutorialChapter02GameStateFileName);
            CopyResourceToRwDir(GameLogicProperties.TutorialChapter03GameStateFileName);
            CopyResourceToRwDir(GameLogicProperties.TutorialChapter04GameStateFileName);
            CopyResourceToRwDir(GameLogicProperties.TutorialChapter05GameStateFileName);
            CopyResourceToRwDir(GameLogicProperties.TutorialChapter06GameStateFileName);
            CopyResourceToRwDir(GameLogicProperties.TutorialChapter07GameStateFileName);
		}

		public static String GetPersistendDataDirectory()
		{
			return UnityEngine.Application.persistentDataPath;
		}

		public static bool IsRunningWithoutUnity()
		{
			return false;
		}

		/// <summary>
		/// For NewGameState the target is persistentDataPath + "/Saves/NewGameState.xml". The Saves
		/// directory is created if missing, and FileMode.Create overwrites any earlier copy, so
		/// every Init call refreshes the files. If Resources.Load finds no text asset, resourceFile
		/// is null and reading .text throws.
		/// </summary>
		private static void CopyResourceToRwDir(String resourceFileName)
		{
			var resourceFile = (UnityEngine.TextAsset)UnityEngine.Resources.Load(resourceFileName, typeof(UnityEngine.TextAsset));
			var resourceData = Encoding.UTF8.GetBytes(resourceFile.text);
			
			var rwFileName = GetPersistendDataDirectory() + "/" + resourceFileName + ".xml";
			var rwFileDir = Path.GetDirectoryName(rwFileName);
			if (!Directory.Exists(rwFileDir))
				Directory.CreateDirectory(rwFileDir);

			var rwFile = new System.IO.FileStream(rwFileName, System.IO.FileMode.Create);
			rwFile.Write(resourceData, 0, resourceData.Length);
			rwFile.Close();
		}

    }

}

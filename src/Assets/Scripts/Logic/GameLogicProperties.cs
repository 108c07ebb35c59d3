/*
 * Log forwards messages to UnityEngine.Debug. GameLogicProperties holds the paths of saved game
 * states, given without an extension and relative to a Resources folder, which Platform.Init
 * copies out.
 */
using System;
using System.Security.Cryptography;
using BrassInternals;

public class Log
{
    public Log() { }

    public static void Debug(string log)
    {
        UnityEngine.Debug.Log(log);
    }

    public static void Warning(string log)
    {
        UnityEngine.Debug.LogWarning(log);
    }

    public static void Error(string log)
    {
        UnityEngine.Debug.LogWarning(log);
    }

    /// <summary>
    /// null becomes the text "null", so a missing object still logs a line instead of throwing.
    /// </summary>
    public static void Write(object obj)
    {
        var msg = obj == null ? "null" : obj.ToString();
        UnityEngine.Debug.Log(msg);
    }

    public static void Exception(Exception exception)
    {
        UnityEngine.Debug.LogException(exception);
    }

    /// <summary>
    /// The context object lets the Unity console link the message to that object.
    /// </summary>
    public static void Exception(Exception exception, UnityEngine.Object context)
    {
        UnityEngine.Debug.LogException(exception, context);
    }
    
}

namespace BrassInternals
{
    public class GameLogicProperties
    {
        public GameLogicProperties()
        {
        }
        /// <summary>
        /// Platform.Init copies every path here except LastGameStateFileName into the persistent
        /// data directory as .xml files.
        /// </summary>
        public static readonly String NewGameStateFileName = "Saves/NewGameState";
        public static readonly String LastGameStateFileName = "Saves/LastGameState";
        public static readonly String TutorialChapter01GameStateFileName = "Saves/TutorialChapter01GameState";
        public static readonly String TutorialChapter02GameStateFileName = "Saves/TutorialChapter02GameState";
        public static readonly String TutorialChapter03GameStateFileName = "Saves/TutorialChapter03GameState";
        public static readonly String TutorialChapter04GameStateFileName = "Saves/TutorialChapter04GameState";
        public static readonly String TutorialChapter05GameStateFileName = "Saves/TutorialChapter05GameState";
        public static readonly String TutorialChapter06GameStateFileName = "Saves/TutorialChapter06GameState";
        public static readonly String TutorialChapter07GameStateFileName = "Saves/TutorialChapter07GameState";
    }
    
}

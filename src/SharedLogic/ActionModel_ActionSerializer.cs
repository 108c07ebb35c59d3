namespace BrassInternals {
    using System;
    using System.IO;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// The serialised form of an action, as sent to the game server and read back by the ActionQueue:
    /// the action's type name and its parameters.
    /// </summary>
    public class ActionSerializer {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(ActionSerializer));

        public string ActionType { get; set; }
        public string ActionParams { get; set; }

        public static string SerializeToString(Action action) {
            ActionSerializer s = new ActionSerializer {
                ActionType = action.GetType().Name,
                ActionParams = action.paramsString
            };
            StringWriter text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true })) {
                serializer.Serialize(writer, s);
            }
            return text.ToString();
        }

        /// <summary>
        /// Rebuilds the action through its constructor from parameters, for the player whose turn it is.
        /// </summary>
        public static explicit operator Action(ActionSerializer s) {
            Type type = Type.GetType("BrassInternals." + s.ActionType, true);
            return (Action)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic,
                null, new object[] { s.ActionParams }, null);
        }
    }
}

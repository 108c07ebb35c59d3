/*
 * Buffers serialized action batches as strings and returns one deserialized Action per Dequeue
 * call. It reads each batch with one XmlReader until no ActionSerializer element is left, then
 * moves on to the next batch.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace BrassInternals
{
	public class ActionQueue
	{
		private XmlReader reader;
		private Queue<string> serializedActions = new Queue<string>();
		private XmlSerializer actionSerializer = new XmlSerializer(typeof(ActionSerializer));

		public ActionQueue() {}

		public Action Dequeue()
		{
			if (reader == null)
			{
				if (serializedActions.Count > 0)
				{
					reader = XmlReader.Create(new StringReader(serializedActions.Dequeue()));
					// The actions wrapper element is optional.
					if (reader.IsStartElement("actions"))
					{
						reader.ReadStartElement("actions");
					}
				}
				else
				{
					return null;
				}
			}
			if (reader.IsStartElement("ActionSerializer"))
			{
				ActionSerializer action = (ActionSerializer) actionSerializer.Deserialize(reader);
				return (Action) action;
			}
			else
			{
				// The current batch is used up, so it is closed and the next one is tried. Null is
				// returned once no batches remain.
				reader.Close();
				reader = null;
				return Dequeue();
			}
		}

		public void Enqueue(string serializedAction)
		{
			serializedActions.Enqueue(serializedAction);
		}

		public void Clear()
		{
			serializedActions.Clear();
			if (reader != null)
			{
				reader.Close();
				reader = null;
			}
		}
	}
}
